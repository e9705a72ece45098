/*
 * A named log with one enabled flag and one write method per level, from Debug to Fatal; each
 * write method takes a message and an optional exception.
 */
using System;

namespace velneNex.Umbrella.Logging
{
	public interface ILog
	{
		string Name { get; }

		bool IsDebugEnabled { get; }
		bool IsInfoEnabled { get; }
		bool IsWarnEnabled { get; }
		bool IsErrorEnabled { get; }
		bool IsFatalEnabled { get; }

		void Debug(object message, Exception exception = null);
		void Info(object message, Exception exception = null);
		void Warn(object message, Exception exception = null);
		void Error(object message, Exception exception = null);
		void Fatal(object message, Exception exception = null);
	}
}
