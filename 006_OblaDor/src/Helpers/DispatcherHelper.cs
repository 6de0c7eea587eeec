namespace OblaDor.Helpers
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    /// <summary>
    /// Runs delegates on the dispatcher of the thread that called Initialize (the UI thread). Every
    /// instance works on that one dispatcher, so the container's instance and Instance agree.
    /// </summary>
    public class DispatcherHelper : IDispatcherHelper
    {
        private static DispatcherHelper _instance;

        public static DispatcherHelper Instance
        {
            get { return _instance ?? (_instance = new DispatcherHelper()); }
        }

        /// <summary>
        /// The dispatcher of the UI thread; taken from the calling thread if Initialize was not called.
        /// </summary>
        public static Dispatcher UIDispatcher
        {
            get
            {
                Initialize();
                return _uiDispatcher;
            }
        }

        private static Dispatcher _uiDispatcher;

        /// <summary>
        /// Call on the UI thread. A dispatcher taken earlier is kept while its thread is alive.
        /// </summary>
        public static void Initialize()
        {
            if (_uiDispatcher == null || !_uiDispatcher.Thread.IsAlive)
            {
                _uiDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        /// <summary>
        /// Blocks until the dispatcher has run everything queued above the given priority. On the UI
        /// thread the queue is pumped meanwhile.
        /// </summary>
        public static void WaitForPriority(DispatcherPriority i_priority)
        {
            Dispatcher dispatcher = UIDispatcher;
            if (dispatcher.CheckAccess())
            {
                var frame = new DispatcherFrame();
                dispatcher.BeginInvoke(i_priority, new DispatcherOperationCallback(ExitFrame), frame);
                Dispatcher.PushFrame(frame);
            }
            else
            {
                var reached = new ManualResetEventSlim();
                dispatcher.BeginInvoke(i_priority, new Action(reached.Set));
                reached.Wait();
            }
        }

        private static object ExitFrame(object i_frame)
        {
            ((DispatcherFrame)i_frame).Continue = false;
            return null;
        }

        public Task BeginInvoke(
            Action i_action, [CallerMemberName] string caller = null, [CallerLineNumber] int line = 0,
            [CallerFilePath] string filePath = null)
        {
            var completion = new TaskCompletionSource<object>();
            UIDispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                {
                    try
                    {
                        i_action();
                        completion.SetResult(null);
                    }
                    catch (Exception e)
                    {
                        completion.SetException(e);
                    }
                }));
            return completion.Task;
        }

        public void Invoke(
            Action i_action, [CallerMemberName] string caller = null, [CallerLineNumber] int line = 0,
            [CallerFilePath] string filePath = null)
        {
            if (UIDispatcher.CheckAccess())
            {
                i_action();
            }
            else
            {
                BeginInvoke(i_action).GetAwaiter().GetResult();
            }
        }

        public void Wait(DispatcherPriority i_priority = DispatcherPriority.ApplicationIdle)
        {
            WaitForPriority(i_priority);
        }
    }
}
