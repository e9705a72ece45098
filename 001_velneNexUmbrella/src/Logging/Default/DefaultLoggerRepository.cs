/*
 * A locked logger list that starts with a DebuggerLogger. Its members can be reached only through
 * ILoggerRepository.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Logging.Default
{
	public class DefaultLoggerRepository : ILoggerRepository
	{
		private List<ILogger> _loggers = new List<ILogger>();

		public DefaultLoggerRepository()
		{
			_loggers.Add(new DebuggerLogger());
		}

		void ILoggerRepository.Register(ILogger logger)
		{
			lock (_loggers)
			{
				_loggers.Add(logger);
			}
		}

		IEnumerable<ILogger> ILoggerRepository.Loggers
		{
			get
			{
				lock (_loggers)
				{
					// Returns a copy, so callers can iterate while other threads register loggers.
					return _loggers.ToArray();
				}
			}
		}
	}
}
