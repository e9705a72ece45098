using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Extensions
{
	public static class SchedulerExtensions
	{
		/// <summary>
		/// Runs the task on the scheduler; disposing the returned value cancels its token.
		/// </summary>
		public static IDisposable ScheduleTask(this IScheduler scheduler, Func<CancellationToken, IScheduler, Task> taskFactory)
		{
			return scheduler.ScheduleAsync((s, ct) => taskFactory(ct, s));
		}

		/// <summary>
		/// Runs the task on the scheduler; disposing the returned value cancels its token.
		/// </summary>
		public static IDisposable Schedule(this IScheduler scheduler, Func<CancellationToken, Task> taskFactory)
		{
			return scheduler.ScheduleAsync((s, ct) => taskFactory(ct));
		}

		/// <summary>
		/// Gives a scheduler that hands the exceptions of its work to onError instead of letting them escape.
		/// </summary>
		public static IScheduler AsSafe(this IScheduler scheduler, Action<Exception> onError = null)
		{
			return NamedSchedulerExtensions.AsSafe(scheduler.Named(null), onError);
		}
	}
}
