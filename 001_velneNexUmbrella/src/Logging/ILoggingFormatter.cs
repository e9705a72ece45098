/*
 * Turns a logging event into its string form for output.
 */
using System.Reactive.Linq;

namespace velneNex.Umbrella.Logging
{
	public interface ILoggingFormatter
	{
		string Format(LoggingEvent loggingEvent);
	}
}
