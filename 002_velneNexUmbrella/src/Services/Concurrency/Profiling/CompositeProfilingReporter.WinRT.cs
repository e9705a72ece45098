/*
 * Forwards each profiling notification to every reporter in construction order; an exception from
 * one reporter stops the reporters after it.
 */
namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public class CompositeProfilingReporter : IProfilingReporter
	{
		private readonly IProfilingReporter[] _reporters;

		public CompositeProfilingReporter(params IProfilingReporter[] reporters)
		{
			_reporters = reporters;
		}

		public void ItemCompleted(ProfilingScheduledItem item)
		{
			foreach (var reporter in _reporters)
			{
				reporter.ItemCompleted(item);
			}
		}

		public void MarkStepCompleted(string name)
		{
			foreach (var reporter in _reporters)
			{
				reporter.MarkStepCompleted(name);
			}
		}
	}
}
