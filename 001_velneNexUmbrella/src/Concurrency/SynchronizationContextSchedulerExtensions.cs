/*
 * Adapts an Rx scheduler into a SynchronizationContext, so callbacks posted or sent to the context
 * run as work on that scheduler.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace velneNex.Umbrella.Concurrency
{
	public static class SynchronizationContextSchedulerExtensions
	{
		public static SynchronizationContext ToSynchronizationContext(this IScheduler scheduler)
		{
			return new SchedulerSynchronizationContext(scheduler);
		}

		private class SchedulerSynchronizationContext : SynchronizationContext
		{
			private IScheduler _source;

			public SchedulerSynchronizationContext(IScheduler source)
			{
				_source = source;
			}

			public override void OperationCompleted()
			{
				base.OperationCompleted();
			}

			public override void OperationStarted()
			{
				base.OperationStarted();
			}

			public override SynchronizationContext CreateCopy()
			{
				return base.CreateCopy();
			}

			/// <summary>
			/// Queues the callback and returns at once. While the callback runs, Current is this
			/// context, and the previous context is put back after it returns.
			/// </summary>
			public override void Post(SendOrPostCallback d, object state)
			{
				Scheduler.Schedule(_source,
					() =>
					{
						var previous = Current;
						SetSynchronizationContext(this);
						try
						{
							d(state);
						}
						finally
						{
							SetSynchronizationContext(previous);
						}
					});
			}

			/// <summary>
			/// Blocks the caller until the callback has run on the scheduler, then throws any
			/// exception it raised on the calling thread. The caller holds gate while scheduling
			/// and Monitor.Wait releases it, so the finally block can take the lock, set done and
			/// pulse. Looping on done also covers work that finished before the wait began.
			/// </summary>
			public override void Send(SendOrPostCallback d, object state)
			{
				var gate = new object();
				var done = false;
				System.Exception exc = null;
				lock (gate)
				{
					Scheduler.Schedule(_source, () =>
					{
						try
						{
							d(state);
						}
						catch (Exception e)
						{
							exc = e;
						}
						finally
						{
							lock (gate)
							{
								done = true;
								Monitor.Pulse(gate);
							}
						}
					});

					while (!done)
					{
						Monitor.Wait(gate);
					}
				}
				if (exc != null) throw exc;
			}
		}
	}
}
