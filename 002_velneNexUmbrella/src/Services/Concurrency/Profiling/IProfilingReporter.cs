namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	/// <summary>
	/// Receives the profiled items once they end, and the steps that the application marks.
	/// </summary>
	public interface IProfilingReporter
	{
		void ItemCompleted(ProfilingScheduledItem item);

		void MarkStepCompleted(string name);
	}
}
