/*
 * An ILogger that writes formatted events to the debug output when they pass an optional filter
 * and its level threshold. Any failure while logging is swallowed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using velneNex.Umbrella;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Logging.Default
{
	public class DebuggerLogger : ILogger
	{


		public Func<LoggingEvent, LoggingEventFilterResult> LoggingEventFilter { get; set; }

		public DebuggerLogger()
		{
			// Error is the default threshold, and _writeLine stays a no-op, so nothing is written
			// until some instance is set to Debug.
			LogLevel = LogLevel.Error;
		}

		public string Name
		{
			get { return "DebuggerLogger"; }
		}



		private LogLevel _logLevel;

		public LogLevel LogLevel
		{
			get
			{
				return _logLevel;
			}
			set
			{
				_logLevel = value;


				if (_logLevel == LogLevel.Debug)
				{
					var method = typeof(Debug).GetMethod("WriteLine", new[] { typeof(string) });
					// The delegate is static, so this switch applies to every instance and stays
					// in place after the level changes again. Binding by reflection avoids the
					// compile-time removal that ConditionalAttribute applies to direct
					// Debug.WriteLine calls.
					_writeLine = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), method);
				}
			}
		}

		private static Action<string> _writeLine = _ => { };

		public void Log(LoggingEvent loggingEvent)
		{
			try
			{
				if (LoggingEventFilter != null)
				{
					var filterResult = LoggingEventFilter(loggingEvent);

					if (filterResult == LoggingEventFilterResult.Ignore)
						return;
				}

				if (LogLevel >= loggingEvent.Level)
				{
					var exceptionString = loggingEvent.Exception.SelectOrDefault(e => e.ToString());
					_writeLine("[{0:u}][{1}][{2}]\n{3} {4}".InvariantCultureFormat(DateTime.Now, loggingEvent.ManagedThreadId, loggingEvent.Level.ToString().ToUpperInvariant(), loggingEvent.Message, exceptionString));
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
