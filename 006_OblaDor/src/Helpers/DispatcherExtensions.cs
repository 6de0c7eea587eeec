// ReSharper disable once CheckNamespace
namespace OblaDor.Helpers
{
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public static class DispatcherExtensions
    {
        /// <summary>
        /// Starts a task that blocks in operation.Wait, so the task completes when the dispatcher
        /// finishes or aborts the operation.
        /// </summary>
        public static Task Task(this DispatcherOperation operation)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() => operation.Wait());
        }
    }
}
