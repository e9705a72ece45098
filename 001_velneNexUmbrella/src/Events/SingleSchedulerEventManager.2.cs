/*
 * Event manager for standard EventHandler<TArgs> delegates, passing the base class a raiser that
 * invokes the handler directly.
 */
#pragma warning disable 1591

namespace velneNex.Umbrella.Events
{
	using System.Reactive.Concurrency;

	public class SingleSchedulerEventManager<TArgs> : SingleSchedulerEventManager<System.EventHandler<TArgs>, TArgs>, IEventManager<TArgs>
	{
		public SingleSchedulerEventManager(object owner, IScheduler scheduler, bool serialRaise = false)
			: base(owner, h => h.Invoke, scheduler, serialRaise)
		{
		}
	}

}
