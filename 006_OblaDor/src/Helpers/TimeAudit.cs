/*
 * Runs an action and, when EnableLogging is on, writes its elapsed time to the NLog debug log with
 * the caller's member name, file name and line. The message overload wraps its text in a TraceKey
 * whose Key and Target are equal, which selects the indented log layout.
 */
using System;
using System.ComponentModel;
using System.IO;
using NLog;
using System.Runtime.CompilerServices;

namespace OblaDor.Helpers
{
	public static class TimeAudit
	{
		private static readonly Logger _logger;

		static TimeAudit()
		{
			_logger = LogManager.GetCurrentClassLogger();
		}

		public static bool EnableLogging { private get; set; }

		public static void Time ( Action i_action, [Localizable ( false )] string message, [ CallerMemberName ] string i_caller = null, [ CallerFilePath ] string i_filePath = null, [CallerLineNumber] int i_line = 0 )
		{
			Time ( i_action, new TraceKey ( ) { Key = message, Target = message }, i_caller, i_filePath, i_line );
		}

        public static void Time ( Action i_action, TraceKey i_callBack, string i_caller = null, string i_filePath = null, int i_line = 0 )
        {
            // The action runs whether or not logging is on; start is read just before it so the
            // measured time covers only the call.
            DateTime start = DateTime.Now;
            i_action.Invoke ( );

			if ( EnableLogging )
			{
				TimeSpan timeDiff = DateTime.Now - start;
				// Truncated to whole milliseconds, so 12.9 ms logs as 12.
				var elapsedMs = ( long )timeDiff.TotalMilliseconds;

				// Only the file name is kept, so a full path ending in TimeAudit.cs becomes
				// TimeAudit.cs; file and line are left out of the log when it is blank.
				i_filePath = ! string.IsNullOrWhiteSpace ( i_filePath ) ? Path.GetFileName ( i_filePath ) : "";


				if ( i_callBack != null && i_callBack.Target != null && i_callBack.Key == i_callBack.Target.ToString ( ) )
				{
					if ( ! string.IsNullOrWhiteSpace ( i_filePath ) )
						_logger.Debug ( "          {4} => ({3})\t{0}\t{1}\ttook\t{2}\tms, {5}:{6}", start.Ticks, i_callBack.Key, elapsedMs, i_callBack.Target, i_caller, i_filePath, i_line );
					else
						_logger.Debug ( "          {4} => ({3})\t{0}\t{1}\ttook\t{2}\tms" , start.Ticks, i_callBack.Key, elapsedMs, i_callBack.Target, i_caller, i_filePath, i_line );
				} else
				{
					if ( ! string.IsNullOrWhiteSpace ( i_filePath ) )
						_logger.Debug ( "{4} => ({3})\t{0}\t{1}\ttook\t{2}\tms, {5}:{6}", start.Ticks, i_callBack.Key, elapsedMs, i_callBack.Target, i_caller, i_filePath, i_line );
					else
						_logger.Debug ( "{4} => ({3})\t{0}\t{1}\ttook\t{2}\tms", start.Ticks, i_callBack.Key, elapsedMs, i_callBack.Target, i_caller, i_filePath, i_line );
				}
			}
		}
	}

	public class TraceKey
	{
		public string Key { get; set; }

		public object Target { get; set; }
	}
}
