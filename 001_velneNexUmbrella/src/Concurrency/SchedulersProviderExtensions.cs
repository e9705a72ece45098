/*
 * Returns the dispatcher scheduler recorded for the current thread, or null when the provider
 * reports that the thread is not on a dispatcher.
 */
using velneNex.Umbrella.Views.Services;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	public static class SchedulersProviderExtensions
	{
		public static IScheduler FindCurrentDispatcher(this ISchedulersProvider provider)
		{
			ISchedulerInfo schedulerInfo = provider.GetCurrentSchedulerInfo();
			if (schedulerInfo.IsOnDispatcher)
			{
				return schedulerInfo.GetDispatcher();
			}
			else
			{
				return null;
			}
		}
	}
}
