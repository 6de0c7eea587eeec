/*
 * Runs an action on a dispatcher's thread, marshalling the call only when the caller is on another
 * thread.
 */
namespace OblaDor.Models
{
    using System;
    using System.Threading;
    using System.Windows.Threading;

    public static class WPFControlThreadingExtensions
    {
        public static void InvokeIfRequired(this Dispatcher i_disp, Action i_doIt, DispatcherPriority i_priority)
        {
            // Invoke blocks until the action has run; on the dispatcher's own thread the action
            // runs inline and the priority goes unused.
            if (i_disp.Thread != Thread.CurrentThread)
            {
                i_disp.Invoke(i_priority, i_doIt);
            }
            else
            {
                i_doIt();
            }
        }
    }
}
