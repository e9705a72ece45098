/*
 * Carries the query-cache transaction that is current when work is scheduled over to the thread
 * where that work runs. Wrap captures the ambient QueryCacheTransaction at scheduling time. When
 * the action later runs, it opens a new transaction with the same policy and time-to-live and
 * disposes it once the action returns. The public Schedule overloads pass this instance as the
 * top-most scheduler to InternalSchedule. InternalSchedule wraps the action as well and forwards
 * it to the inner named scheduler.
 */
using System;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Concurrency
{
	public class CachePropagationScheduler : INamedScheduler
	{
		private readonly INamedScheduler _scheduler;
		private readonly string _name;

		public CachePropagationScheduler(IScheduler scheduler, string name = "CachePropagation")
		{
			// A scheduler that is not already an INamedScheduler is adapted through
			// Named("Inner"), so that InternalSchedule can always be forwarded to it.
			_scheduler = scheduler as INamedScheduler
				?? scheduler.Named("Inner");
			_name = name;
		}

		public DateTimeOffset Now
		{
			get { return _scheduler.Now; }
		}

		public INamedScheduler Parent
		{
			get { return _scheduler; }
		}

		public string Name
		{
			get { return _name; }
		}

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			return InternalSchedule(this, state, Wrap(action));
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return InternalSchedule(this, state, dueTime, Wrap(action));
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return InternalSchedule(this, state, dueTime, Wrap(action));
		}

		private Func<IScheduler, TState, IDisposable> Wrap<TState>(Func<IScheduler, TState, IDisposable> action)
		{
			// The transaction is read here, on the calling thread, while the action is being
			// queued; it is not read on the thread that later runs the action.
			if (QueryCacheTransaction.Current != null)
			{
				var transaction = QueryCacheTransaction.Current;
				return (scheduler, state) =>
				{
					// The new transaction is disposed as soon as the action returns, so its scope
					// covers only this one run.
					using (new QueryCacheTransaction(transaction.Policy, transaction.TimeToLive))
					{
						// The action receives this scheduler rather than the one that invoked it,
						// so any work it schedules recursively also passes through the
						// propagation.
						return action(this, state);
					}
				};
			}
			else
			{
				// With no current transaction, the action is forwarded unchanged.
				return action;
			}
		}

		/// <summary>
		/// The topMostScheduler given by outer layers is passed down unchanged, so the inner
		/// scheduler knows which scheduler sits outermost.
		/// </summary>
		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
		{
			return _scheduler.InternalSchedule(topMostScheduler, state, Wrap(action));
		}

		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return _scheduler.InternalSchedule(topMostScheduler, state, dueTime, Wrap(action));
		}

		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return _scheduler.InternalSchedule(topMostScheduler, state, dueTime, Wrap(action));
		}
	}
}
