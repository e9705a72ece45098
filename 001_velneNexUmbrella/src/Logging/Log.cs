/*
 * A named log that forwards each call to every logger in the repository whose level admits it,
 * building one LoggingEvent per logger. The Is*Enabled flags are a snapshot taken when the log is
 * built or refreshed. WriteLog does not consult them and rereads the logger list on every call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace velneNex.Umbrella.Logging
{
	public class Log : ILog
	{
		private readonly ILoggerRepository _repository;

		public Log(string name, ILoggerRepository repository)
		{
			_repository = repository;
			Name = name;

			RefreshLevel();
		}

		internal void RefreshLevel()
		{
			// A level counts as enabled when it is at or below the highest level of any registered
			// logger. Loggers added later change nothing until RefreshLevel runs again.
			var allLevel = _repository.Loggers.Max(a => a.LogLevel);

			IsDebugEnabled = LogLevel.Debug <= allLevel;
			IsErrorEnabled = LogLevel.Error <= allLevel;
			IsFatalEnabled = LogLevel.Fatal <= allLevel;
			IsInfoEnabled = LogLevel.Info <= allLevel;
			IsWarnEnabled = LogLevel.Warn <= allLevel;
		}

		public string Name { get; private set; }
		public bool IsDebugEnabled { get; private set; }
		public bool IsErrorEnabled { get; private set; }
		public bool IsFatalEnabled { get; private set; }
		public bool IsInfoEnabled { get; private set; }
		public bool IsWarnEnabled { get; private set; }

		public void Debug(object message, Exception exception)
		{
			WriteLog(LogLevel.Debug, message, exception);
		}

		public void Error(object message, Exception exception)
		{
			WriteLog(LogLevel.Error, message, exception);
		}

		public void Fatal(object message, Exception exception)
		{
			WriteLog(LogLevel.Fatal, message, exception);
		}

		public void Info(object message, Exception exception)
		{
			WriteLog(LogLevel.Info, message, exception);
		}

		public void Warn(object message, Exception exception)
		{
			WriteLog(LogLevel.Warn, message, exception);
		}

		private void WriteLog(LogLevel logLevel, object message, Exception exception)
		{
			foreach (var logger in _repository.Loggers)
			{
				if (logger.LogLevel >= logLevel)
				{
					logger.Log(
						new LoggingEvent(
							logLevel,
							this,
							message,
							exception,
							Thread.CurrentThread.ManagedThreadId
						)
					);
				}
			}
		}
	}
}
