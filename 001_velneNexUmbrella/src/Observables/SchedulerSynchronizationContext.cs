/*
 * Adapts an Rx IScheduler to SynchronizationContext: posted callbacks are queued on the scheduler,
 * while sent callbacks run inline on the calling thread.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace velneNex.Umbrella.Observables
{
	internal class SchedulerSynchronizationContext : SynchronizationContext
	{
		private IScheduler _source;

		public SchedulerSynchronizationContext(IScheduler source)
		{
			_source = source;
		}

		public Exception Exception { get; private set; }

		public override void Post(SendOrPostCallback d, object state)
		{
			_source.Schedule(() => d(state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			try
			{
				d(state);
			}
			catch (Exception e)
			{
				// The exception is kept rather than rethrown, and a later failure overwrites it.
				Exception = e;
			}
		}
	}
}
