namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// An event loop whose items run by priority, the lowest value first.
	/// </summary>
	public interface IPriorityEventLoopScheduler : INamedScheduler
	{
		INamedScheduler CreatePriorityScheduler(int priority, string name);
	}
}
