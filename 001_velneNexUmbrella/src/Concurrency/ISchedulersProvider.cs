using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Gives the default scheduler of the application and tells on which scheduler the caller runs.
	/// </summary>
	public interface ISchedulersProvider
	{
		IScheduler Default { get; }

		ISchedulerInfo GetCurrentSchedulerInfo();
	}
}
