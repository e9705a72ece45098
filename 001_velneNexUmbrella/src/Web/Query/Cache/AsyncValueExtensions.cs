using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Web.Cache;

namespace velneNex.Umbrella.Web.Query.Cache
{
	/// <summary>
	/// Helpers to allow extending the CacheSemantic into upper level of requests.
	/// For example, it allows to extend the cache semantic to include the GET used to validate a stale entity.
	/// </summary>
	public static class AsyncValueExtensions
	{
		/// <summary>
		/// Ensures that all queries resulting from the observable (source) will share the same cache transaction (see <see cref="QueryCacheTransaction"/>).
		/// </summary>
		public static IAsyncValue<T> CacheTransaction<T>(this IAsyncValue<T> source, CachePolicy policy, TimeSpan? ttl = null)
		{
			return Observable
				.Create<T>(observer =>
				{
					using (new QueryCacheTransaction(policy, ttl))
					{
						return source.Subscribe(observer);
					}
				})
				.AsAsyncValue();
		}

		/// <summary>
		/// Specify that all request that results from the observable will share the same <see cref="QueryCacheTransaction"/> as the thread/scheduler used when subscribing.
		/// When using resulting observable, queries issued will use the same cache policy/ttl as the one used when subscribing.
		/// </summary>
		public static IObservable<T> SynchronizeCachePolicy<T>(this IObservable<T> observable, string memberName = "", int lineNumber = 0)
		{
			return Observable.Create<T>(
				observer =>
				{
					// Explicitly capture the current transaction
					var originalTransaction = QueryCacheTransaction.Current;
					if (originalTransaction != null)
					{
						return
							observable
								.Do(_ =>
								{
									if (QueryCacheTransaction.Current.SelectOrDefault(c => (CachePolicy?)c.Policy) != originalTransaction.SelectOrDefault(c => (CachePolicy?)c.Policy))
									{
										observable.Log().WarnFormat("[{0}/{1}] Cache transaction changed", memberName, lineNumber);
									}
								})
								.ObserveOn(new CacheTransactionScheduler(Scheduler.Immediate, originalTransaction))
								.Subscribe(observer);
					}
					else
					{
						return observable.Subscribe(observer);
					}
				}
			);
		}
	}
}
