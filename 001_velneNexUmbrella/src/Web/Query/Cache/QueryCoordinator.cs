/*
 * Shares one live observable among callers that ask for the same URI under the same cache policy
 * and time to live, both read from the current query cache transaction. Observe builds a
 * QueryEntry key. The first caller's source is wrapped so that it removes its own entry when it
 * ends, and later callers with an equal key get that same wrapped observable. The entry map is the
 * only shared state, so once a query finishes or is torn down, the next identical call starts a
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Windows.UI.Core;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using System.Collections.Immutable;

namespace velneNex.Umbrella.Web.Query.Cache
{
	/// <summary>
	/// A default implementation of the query coordination service which will 
	/// coalesce live queries that share the same URI, cache policy and time to live
	/// </summary>
	public class QueryCoordinator : IQueryCoordinator
	{
		private IScheduler _replayScheduler;

		/// <summary>
		/// Values are typed as object because queries of different element types share this map,
		/// and Observe casts back on the way out.
		/// </summary>
		private readonly SynchronizedDictionary<QueryEntry, object> _liveQueries = new SynchronizedDictionary<QueryEntry, object>();

		public QueryCoordinator(IScheduler replayScheduler = null)
		{
			_replayScheduler = replayScheduler ?? Schedulers.Default;
		}

		IObservable<T> IQueryCoordinator.Observe<T>(IQuery sourceQuery, Func<IObservable<T>> source)
		{
			var queryTransaction = QueryCacheTransaction.Current;
			var entry = new QueryEntry(
				sourceQuery.Uri,
				queryTransaction.SelectOrDefault(t => (CachePolicy?)t.Policy),
				queryTransaction.SelectOrDefault(t => t.TimeToLive));

			// This is set only inside the factory, so it is true only when this call started the
			// query rather than joining one.
			var created = false;
			var liveQuery = _liveQueries.FindOrCreate(entry, () =>
			{
				created = true;

				return source()
					.Finally(() => _liveQueries.Remove(entry))
					.ReplayOneRefCount(_replayScheduler);
			});

			if (this.Log().IsDebugEnabled)
			{
				if (created)
				{
					this.Log().DebugFormat("[QUERY_CREATED] {0}/{1}/{2} ({3} Pending)", sourceQuery.Uri.OriginalString, entry.CachePolicy, entry.TimeToLive, _liveQueries.Count);
				}
				else
				{
					this.Log().DebugFormat("[QUERY_COALESCED] {0}/{1}/{2} ({3} Pending)", sourceQuery.Uri.OriginalString, entry.CachePolicy, entry.TimeToLive, _liveQueries.Count);
				}
			}

			// An equal key requested with another element type finds an observable it cannot use,
			// so this throws instead of returning null.
			if (!(liveQuery is IObservable<T>))
			{
				throw new InvalidOperationException("The type of the observable for [{0}] is different from this query. (is [{1}, should be [{2}])".InvariantCultureFormat(sourceQuery.Uri, typeof(IObservable<T>), liveQuery.GetType()));
			}

			return liveQuery as IObservable<T>;
		}

		private class QueryEntry
		{
			public QueryEntry(Uri uri, CachePolicy? cachePolicy, TimeSpan? timeToLive)
			{
				Uri = uri;
				CachePolicy = cachePolicy;
				TimeToLive = timeToLive;
			}

			public Uri Uri { get; private set; }
			public CachePolicy? CachePolicy { get; private set; }
			public TimeSpan? TimeToLive { get; private set; }

			public override bool Equals(object obj)
			{
				var other = obj as QueryEntry;
				if (other != null)
				{
					return Uri == other.Uri
						&& CachePolicy == other.CachePolicy
						&& TimeToLive == other.TimeToLive;
				}

				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return Uri.GetHashCode()
					^ CachePolicy.SelectOrDefault(p => p.GetHashCode())
					^ TimeToLive.SelectOrDefault(p => p.GetHashCode());
			}
		}
	}
}
