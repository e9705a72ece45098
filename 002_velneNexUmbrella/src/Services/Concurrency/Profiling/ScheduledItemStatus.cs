/*
 * Lists the states of a profiled item; Scheduled is the zero value, so every item starts there.
 */
namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public enum ScheduledItemStatus
	{
		Scheduled,
		Running,
		Completed,
		Faulted,
		Canceled
	}
}
