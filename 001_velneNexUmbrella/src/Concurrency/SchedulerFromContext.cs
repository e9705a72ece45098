/*
 * Immutable pair of a SchedulerType and the IScheduler it labels, both set once in the
 * constructor.
 */
namespace velneNex.Umbrella.Concurrency
{
	using System.Reactive.Concurrency;

	public class SchedulerFromContext
	{
		public SchedulerType Type { get; }
		public IScheduler Scheduler { get; }

		public SchedulerFromContext(SchedulerType type, IScheduler scheduler)
		{
			Type = type;
			Scheduler = scheduler;
		}
	}
}
