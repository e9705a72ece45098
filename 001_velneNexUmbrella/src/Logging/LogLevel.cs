namespace velneNex.Umbrella.Logging
{
	/// <summary>
	/// From the most severe to the most verbose: a logger writes the events whose level is at most its own.
	/// </summary>
	public enum LogLevel
	{
		Fatal,
		Error,
		Warn,
		Info,
		Debug
	}
}
