/*
 * The outcome of filtering a logging event: accept it or ignore it.
 */
namespace velneNex.Umbrella.Logging
{
	public enum LoggingEventFilterResult
	{
		Accept,
		Ignore
	}
}
