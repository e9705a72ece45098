namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Gives the scheduler of each priority level.
	/// </summary>
	public interface IPriorityScheduler : INamedScheduler
	{
		INamedScheduler GetForPriority(SchedulingPriority priority, string name);
	}
}
