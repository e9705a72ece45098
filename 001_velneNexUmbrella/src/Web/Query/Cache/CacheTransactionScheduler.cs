/*
 * Wraps another Rx scheduler so that each action it runs executes inside a new
 * QueryCacheTransaction with a fixed policy and TTL, which is disposed when the action returns.
 * The policy and TTL are given directly or copied from a reference transaction when the scheduler
 * is built. Every Schedule overload forwards to the inner scheduler and hands the action this
 * wrapper instead of the inner scheduler, so recursive scheduling passes through the wrapper
 * again. The stateless overloads use the inner scheduler's IScheduler2 path when it has one, and
 * otherwise fall back to the stateful overloads.
 */
using System;
using System.Reactive.Concurrency;

using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Web.Query.Cache
{
	/// <summary>
	/// Intended to embed the queries issued when entering/leaving continuation into a <see cref="QueryCacheTransaction"/>.
	/// </summary>
	public class CacheTransactionScheduler
		: IWrappingScheduler, IScheduler2
	{
		private readonly IScheduler _scheduler;
		private readonly CachePolicy _policy;
		private readonly TimeSpan? _ttl;

		public CacheTransactionScheduler(IScheduler scheduler, CachePolicy policy, TimeSpan? ttl)
		{
			_scheduler = scheduler;
			_policy = policy;
			_ttl = ttl;
		}

		/// <summary>
		/// Only the reference transaction's Policy and TimeToLive are kept, not the instance, so
		/// each run gets its own new transaction with those values; a null reference throws at
		/// once.
		/// </summary>
		public CacheTransactionScheduler(IScheduler scheduler, QueryCacheTransaction referenceTransaction)
			: this(scheduler, referenceTransaction.Policy, referenceTransaction.TimeToLive)
		{
		}

		public DateTimeOffset Now
		{
			get { return _scheduler.Now; }
		}

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			// The transaction covers only the synchronous run of the action; passing this rather
			// than the inner scheduler makes any rescheduling by the action get a transaction
			// again.
			return _scheduler.Schedule(state, (scheduler, state1) =>
			{
				using (new QueryCacheTransaction(_policy, _ttl))
				{
					return action(this, state1);
				}
			});
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return _scheduler.Schedule(state, dueTime, (scheduler, state1) =>
			{
				using (new QueryCacheTransaction(_policy, _ttl))
				{
					return action(this, state1);
				}
			});
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return _scheduler.Schedule(state, dueTime, (scheduler, state1) =>
			{
				using (new QueryCacheTransaction(_policy, _ttl))
				{
					return action(this, state1);
				}
			});
		}

		public IDisposable Schedule(Func<IScheduler, IDisposable> action)
		{
			// The stateless overloads exist only on IScheduler2, so an inner scheduler without it
			// cannot take the call directly.
			var scheduler2 = _scheduler as IScheduler2;
			if (scheduler2 != null)
			{
				return scheduler2.Schedule(co =>
				{
					using (new QueryCacheTransaction(_policy, _ttl))
					{
						return action(this);
					}
				});
			}

			// Fallback: the null state is ignored and the stateful overload supplies the
			// transaction.
			return this.Schedule<object>(null, (s, st) => action(s));
		}

		public IDisposable Schedule(TimeSpan dueTime, Func<IScheduler, IDisposable> action)
		{
			var scheduler2 = _scheduler as IScheduler2;
			if (scheduler2 != null)
			{
				return scheduler2.Schedule(dueTime, co =>
				{
					using (new QueryCacheTransaction(_policy, _ttl))
					{
						return action(this);
					}
				});
			}

			return this.Schedule<object>(null, dueTime, (s, st) => action(s));
		}

		public IDisposable Schedule(DateTimeOffset dueTime, Func<IScheduler, IDisposable> action)
		{
			var scheduler2 = _scheduler as IScheduler2;
			if (scheduler2 != null)
			{
				return scheduler2.Schedule(dueTime, co =>
				{
					using (new QueryCacheTransaction(_policy, _ttl))
					{
						return action(this);
					}
				});
			}

			return this.Schedule<object>(null, dueTime, (s, st) => action(s));
		}
	}
}
