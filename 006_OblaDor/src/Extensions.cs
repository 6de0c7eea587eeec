/*
 * Extension helpers for running an action over a sequence, trimming the start of a string and
 * raising events, with one retry when a property-change handler throws.
 */
using OblaDor.Helpers;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

public static class Extensions
{
    public static void Each<T>(this IEnumerable<T> i_items, System.Action<T> i_action)
    {
        foreach (var item in i_items)
        {
            i_action(item);
        }
    }

    /// <summary>
    /// Drops the first i_length characters, so "abcdef" with 2 gives "cdef"; Substring throws when
    /// i_length is negative or longer than the string.
    /// </summary>
    public static string StripLeft(this string i_value, int i_length)
    {
        var length = i_value.Length - i_length;

        return i_value.Substring(i_length, length);
    }

    public static void Raise(this PropertyChangedEventHandler i_eventHandler, object i_source, string i_propertyName, bool onceThroughAlready = false)
    {
        if (i_eventHandler != null)
        {
            try
            {
                i_eventHandler(i_source, new PropertyChangedEventArgs(i_propertyName));
            }
            catch
            {
                // On a first failure, waits until the dispatcher reaches application idle and
                // raises once more with the flag set, so a second failure is swallowed without
                // further retries.
                if (!onceThroughAlready)
                {
                    DispatcherHelper.WaitForPriority(DispatcherPriority.ApplicationIdle);

                    i_eventHandler.Raise(i_source, i_propertyName, true);
                }
            }
        }
    }

    public static void Raise(this EventHandler i_eventHandler, object i_source)
    {
        if (i_eventHandler != null)
        {
            i_eventHandler(i_source, EventArgs.Empty);
        }
    }
}
