/*
 * Wraps a scheduler so that work scheduled while a QueryCacheTransaction is current runs inside a
 * new transaction with the same Policy and TimeToLive. That transaction is disposed when the
 * action returns. Every overload passes its action through Wrap before handing it to the inner
 * scheduler. The IScheduler2 overloads use the inner scheduler's IScheduler2 form when it has one,
 * and otherwise fall back to the state-taking overload with a null state.
 */
using velneNex.Umbrella.Web.Query.Cache;
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// A scheduler wrapper which propagates the QueryCacheTransaction.
	/// </summary>
	public class CachePropagationScheduler : IScheduler2
	{
		private readonly IScheduler _scheduler;

		public CachePropagationScheduler(IScheduler scheduler)
		{
			_scheduler = scheduler;
		}

		#region Implementation on IScheduler
		public DateTimeOffset Now
			=> _scheduler.Now;

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			=> _scheduler.Schedule(state, Wrap(action, state));

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			=> _scheduler.Schedule(state, dueTime, Wrap(action, state));

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			=> _scheduler.Schedule(state, dueTime, Wrap(action, state));
		#endregion

		#region Implementation of IScheduler2
		public IDisposable Schedule(Func<IScheduler, IDisposable> action)
		{
			action = Wrap(action);

			var s2 = _scheduler as IScheduler2;
			return s2 != null
				? s2.Schedule(action)
				: _scheduler.Schedule((object)null, (s, st) => action(s));
		}

		public IDisposable Schedule(DateTimeOffset dueTime, Func<IScheduler, IDisposable> action)
		{
			action = Wrap(action);

			var s2 = _scheduler as IScheduler2;
			return s2 != null
				? s2.Schedule(dueTime, Wrap(action))
				: _scheduler.Schedule((object)null, dueTime, (s, st) => action(s));
		}

		public IDisposable Schedule(TimeSpan dueTime, Func<IScheduler, IDisposable> action)
		{
			action = Wrap(action);

			var s2 = _scheduler as IScheduler2;
			return s2 != null
				? s2.Schedule(dueTime, action)
				: _scheduler.Schedule((object)null, dueTime, (s, st) => action(s));
		}
		#endregion

		#region Implementation (helpers)
		private Func<IScheduler, TState, IDisposable> Wrap<TState>(Func<IScheduler, TState, IDisposable> action, TState state)
		{
			// The state is bound into the closure here, so the state argument the inner scheduler
			// passes back at run time is ignored.
			var wrapped = Wrap(s => action(s, state));
			return (s, st) => wrapped(s);
		}

		private Func<IScheduler, IDisposable> Wrap(Func<IScheduler, IDisposable> action)
		{
			// The transaction is read when the work is scheduled, not when it runs, so the
			// caller's cache settings carry over to a later time or another thread.
			var transaction = QueryCacheTransaction.Current;
			if (transaction != null)
			{
				return scheduler =>
				{
					using (new QueryCacheTransaction(transaction.Policy, transaction.TimeToLive))
					{
						// Passing this wrapper rather than the inner scheduler means work
						// rescheduled from inside the action is wrapped again.
						return action(this);
					}
				};
			}
			else
			{
				return action;
			}
		}
		#endregion
	}
}
