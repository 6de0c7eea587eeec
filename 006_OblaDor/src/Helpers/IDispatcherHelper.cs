/*
 * Contract for running delegates on the UI thread: BeginInvoke hands back a Task for the queued
 * work, while Invoke returns nothing. When callers leave out the trailing arguments, the compiler
 * fills in their member name, line and file. Its PelteLioIoc attribute makes it part of
 * PelteLioCore's registration scan.
 */
namespace OblaDor.Helpers
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using NLog;

    using OblaDor.Attributes;

    /// <summary>
    /// Provides a utility to conveniently invoke delegates asynchronously or synchronously on the UI thread.
    /// </summary>
    [PelteLioIoc(PelteLioIocBehavior.AutoRegister, PelteLioIocType.Class, PelteLioIocLifetime.Singleton, Type = PelteLioIocType.Interface)]
    public interface IDispatcherHelper
    {
        Task BeginInvoke(
            Action i_action, [CallerMemberName] string caller = null, [CallerLineNumber] int line = 0, 
            [CallerFilePath] string filePath = null);

        void Invoke(
            Action i_action, [CallerMemberName] string caller = null, [CallerLineNumber] int line = 0, 
            [CallerFilePath] string filePath = null);

        void Wait(DispatcherPriority i_priority = DispatcherPriority.ApplicationIdle);
    }
}
