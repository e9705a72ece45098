/*
 * Loggers are added through Register and read back through Loggers.
 */
using System.Collections.Generic;

namespace velneNex.Umbrella.Logging
{
	public interface ILoggerRepository
	{
		void Register(ILogger logger);

		IEnumerable<ILogger> Loggers { get; }
	}
}
