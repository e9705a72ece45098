namespace velneNex.Umbrella.Logging
{
	/// <summary>
	/// Writes the logging events whose level its LogLevel admits.
	/// </summary>
	public interface ILogger
	{
		LogLevel LogLevel { get; set; }

		void Log(LoggingEvent loggingEvent);
	}
}
