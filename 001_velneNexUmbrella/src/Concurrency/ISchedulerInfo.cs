/*
 * Reports whether code runs on the dispatcher and exposes the dispatcher's Rx scheduler.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Concurrency
{
	public interface ISchedulerInfo
	{
		bool IsOnDispatcher { get; }
		IScheduler GetDispatcher();
	}
}
