/*
 * Wraps a scheduler in a ProfilingScheduler only when IsProfilingActive is set when this is
 * called; otherwise the same scheduler is returned unchanged.
 */
using System.Reactive.Concurrency;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public static class ProfilingSchedulerExtensions
	{
		public static INamedScheduler Profile(this INamedScheduler scheduler, IProfilingReporter reporter, string name)
		{
			if(!ProfilingScheduler.IsProfilingActive)
			{
				return scheduler;
			}

			return new ProfilingScheduler(scheduler, reporter, name);
		}
	}
}
