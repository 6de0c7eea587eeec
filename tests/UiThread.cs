using System;
using System.Threading;
using System.Windows.Threading;
using OblaDor.Helpers;

namespace Tests
{
    /// <summary>
    /// One pumped dispatcher thread for the whole run, set up as the UI thread of DispatcherHelper.
    /// </summary>
    public static class UiThread
    {
        public static readonly Dispatcher Dispatcher = Start();

        private static Dispatcher Start()
        {
            Dispatcher dispatcher = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                DispatcherHelper.Initialize();
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return dispatcher;
        }

        /// <summary>Waits until the UI thread has run everything queued so far.</summary>
        public static void Flush()
        {
            var _ = Dispatcher;
            DispatcherHelper.WaitForPriority(DispatcherPriority.ContextIdle);
        }

        public static bool WaitFor(Func<bool> i_Condition)
        {
            for (var i = 0; i < 200 && !i_Condition(); i++)
                Thread.Sleep(25);
            return i_Condition();
        }
    }
}
