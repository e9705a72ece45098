/*
 * Immutable record of one log call: its level, source log, message and exception, plus the id and
 * name of the writing thread.
 */
using System;
using System.Threading;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Logging
{
	public class LoggingEvent
	{
		public LoggingEvent(LogLevel level, ILog source, object message, Exception exception, int managedThreadId, string threadName = null)
		{
			Level = level;
			Source = source;
			Message = message;
			Exception = exception;
			ManagedThreadId = managedThreadId;
			// Defaults to the name of the thread that builds the event, which Log does on the
			// logging thread. Unnamed threads give null.
			ThreadName = threadName ?? Thread.CurrentThread.Name;
		}

		public LogLevel Level { get; private set; }
		public ILog Source { get; private set; }
		public object Message { get; private set; }
		public int ManagedThreadId { get; private set; }
		public string ThreadName { get; private set; }
		public Exception Exception { get; private set; }
	}
}
