/*
 * Formats an event as one line: time, thread, level, log name, message and exception.
 */
using System;

namespace velneNex.Umbrella.Logging.Default
{
	public class DefaultLoggingFormatter : ILoggingFormatter
	{
		public string Format(LoggingEvent loggingEvent)
		{
			return "[{0:u}][{1}][{2}][{3}] {4} {5}".InvariantCultureFormat(
				DateTime.Now,
				loggingEvent.ManagedThreadId,
				loggingEvent.Level.ToString().ToUpperInvariant(),
				loggingEvent.Source.SelectOrDefault(s => s.Name),
				loggingEvent.Message,
				loggingEvent.Exception.SelectOrDefault(e => e.ToString()));
		}
	}
}
