namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Which of the application's schedulers (ISchedulers) a scheduler is.
	/// </summary>
	public enum SchedulerType
	{
		Dispatcher,
		ThreadPool,
		Immediate,
		NewThread,
		CurrentThread
	}
}
