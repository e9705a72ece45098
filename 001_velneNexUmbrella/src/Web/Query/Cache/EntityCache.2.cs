/*
 * Serves a query entity's value through a cache service keyed by the query URI, picking a strategy
 * on each subscription from the policy of the ambient QueryCacheTransaction. Its dependencies come
 * from the service locator exposed by the source entity's query. Whenever FetchOriginalEntity
 * pulls a value from the source, it stores that value in the cache for seven days before passing
 * it on. The CacheAndRefresh, CacheThenRefresh, CacheOnly and NoCache paths run their pipelines
 * through the query coordinator and SynchronizeCachePolicy; the Discard path subscribes the
 * observer directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Web.Cache;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Web.Query.Cache
{
    /// <summary>
    /// Defines a cache for entities returned by a query.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    public class EntityCache<T> : IQueryEntity<T>
        where T : class
    {
        /// <summary>
        /// Wrapped entity; its Query supplies both the URI used as the cache key and the service
        /// locator.
        /// </summary>
        private readonly IQueryEntity<T> sourceEntity;

        private static readonly ILog _log = LogManager.GetLogger(typeof(EntityCache<T>));

        public IServiceLocator ServiceLocator
        {
            // The direct cast requires the query to implement IServiceLocatorProvider, otherwise
            // it throws InvalidCastException, which would already happen in the constructor.
            get { return ((IServiceLocatorProvider)Query).ServiceLocator; }
        }

        public IQuery Query
        {
            get { return sourceEntity.Query; }
        }

        public ICacheService CacheService
        {
            get;
            set;
        }

        public ISchedulers Schedulers
        {
            get;
            private set;
        }

        private readonly IQueryCoordinator _coordinator;

        public EntityCache(IQueryEntity<T> source)
        {
            this.sourceEntity = source;
            // The cache service is resolved as a named instance, so it can differ from the default
            // ICacheService registration.
            CacheService = ServiceLocator.GetInstance<ICacheService>(EntityCache.CacheServiceName);
            Schedulers = ServiceLocator.GetInstance<ISchedulers>();
            _coordinator = ServiceLocator.GetInstance<IQueryCoordinator>();

            // Only ICachedQuery sources set a cap; for any other query MaximumTimeToLive stays
            // null and transaction TTLs are used uncapped.
            var cachedQuery = source.Query as ICachedQuery;
            if (cachedQuery != null)
            {
                MaximumTimeToLive = cachedQuery.MaximumTimeToLive;
            }
        }

        private TimeSpan? MaximumTimeToLive
        {
            get;
            set;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Inherit, a missing policy and any value not handled below all fall through to
            // CacheAndRefreshPolicy.
            CachePolicy? policy = QueryCacheTransaction.Current.SelectOrDefault(a => (CachePolicy?)a.Policy);

            if (policy.HasValue)
            {
                switch (policy.GetValueOrDefault())
                {
                    case CachePolicy.Inherit:
                        break;
                    case CachePolicy.NoCache:
                        return NoCachePolicy(observer);
                    case CachePolicy.CacheOnly:
                        // CacheOnly uses the same TTL-checked lookup but never contacts the source
                        // on a miss.
                        return CacheThenRefreshPolicy(observer, cacheOnly: true);
                    case CachePolicy.CacheThenRefresh:
                        return CacheThenRefreshPolicy(observer);
                    case CachePolicy.Discard:
                        return DiscardPolicy(observer);
                }
            }
            return CacheAndRefreshPolicy(observer);
        }

        /// <summary>
        /// Gets the date the entity was created, ie when it was retrieved from the original query.
        /// 
        /// This value is based on the X-Umbrella-CreationTime http header.
        /// </summary>
        /// <param name="entity">The entity to get the creation time of.</param>
        /// <returns>A <see cref="DateTimeOffset"/> or null.</returns>
        public static DateTimeOffset? GetCreationTime(object entity)
        {
            // The metadata is a string array, as HTTP headers can repeat; only its first value is
            // parsed.
            var creationTimeString = EntityMetadata.GetMetadata<string[]>(entity, "X-Umbrella-CreationTime").Safe().FirstOrDefault();
            DateTimeOffset creationTime;
            // The round-trip "o" format is required; AssumeUniversal treats a string without an
            // offset as UTC. Missing or unparsable values give null.
            if (creationTimeString.HasValue() && DateTimeOffset.TryParseExact(creationTimeString, "o", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out creationTime))
            {
                return creationTime;
            }

            return null;
        }

        private IDisposable DiscardPolicy(IObserver<T> observer)
        {
            // Remove the existing item from the cache, then make a new request to the source entity.
            IAsyncValue<Unit> remove = CacheService.RemoveItemAsync(Query.Uri.ToString());

            if (_log.IsDebugEnabled)
            {
                remove = remove.Do(_ => _log.DebugFormat("ENTITY_CACHE_DISCARD: {0}", Query.Uri)).AsAsyncValue();
            }

            if (Query is ICachedQuery)
            {
                // If the query supports caching, make a new request immediately.
                remove = remove.SelectValue(_ => ((ICachedQuery)Query).ToEntity<T>().CacheTransaction(CachePolicy.CacheThenRefresh, null).SelectCompletedAsUnit());
            }

            // The observer only receives an empty completion once removal, and any refetch, have
            // finished.
            return remove.SelectValue(_ => AsyncValue.Empty<T>(Schedulers.ThreadPool)).NormalizeCacheQueryEmptyObservable(Schedulers.ThreadPool).Subscribe(observer);
        }

        private IDisposable CacheAndRefreshPolicy(IObserver<T> observer)
        {
            // Captured by the logging callbacks to tell a hit from a miss at completion; it has no
            // effect on the output.
            bool gotResponse = false;
            var cachedEntity = CacheService.GetItem<T>(Query.Uri.ToString());

            if (_log.IsDebugEnabled)
            {
                cachedEntity = cachedEntity.Do(
                    _ =>
                    {
                        _log.DebugFormat("ENTITY_CACHE_HIT: {0}", Query.Uri);
                        gotResponse = true;
                    },
                    onAnyCompleted: () =>
                    {
                        if (!gotResponse)
                        {
                            _log.DebugFormat("ENTITY_CACHE_MISS: {0}", Query.Uri);
                        }
                    }).AsAsyncValue();
            }

            // Races the cached value against a fresh fetch and keeps whichever arrives first.
            // Take(1) disposes the fetch subscription, but keepRunning makes that disposal a
            // no-op, so the source result still gets written to the cache as a background refresh.
            var output = cachedEntity
                .Select(item => item.Value)
                .Merge(FetchOriginalEntity(keepRunning: true))
                .Take(1);

            return _coordinator.Observe(sourceEntity.Query, () => output)
                .SynchronizeCachePolicy()
                .Subscribe(observer);
        }

        private IDisposable CacheThenRefreshPolicy(IObserver<T> observer, bool cacheOnly = false)
        {
            // Example: a transaction TTL of one hour with a MaximumTimeToLive of ten minutes
            // becomes ten minutes. A null ttl makes the lifted comparison false and stays null.
            var ttl = QueryCacheTransaction.Current.SelectOrDefault(t => t.TimeToLive);

            if (MaximumTimeToLive.HasValue && ttl > MaximumTimeToLive.Value)
            {
                ttl = MaximumTimeToLive.Value;
            }

            bool gotResponse = false;
            // Stale entries are filtered out here, so an expired item behaves exactly like a cache
            // miss downstream.
            var cachedEntity = CacheService.GetItem<T>(Query.Uri.ToString())
                .Where(item => IsValidEntry(item, ttl));

            if (_log.IsDebugEnabled)
            {
                cachedEntity = cachedEntity.Do(
                    item =>
                    {
                        // Falls back to the current time only for the log line; validity itself is
                        // decided in IsValidEntry.
                        var creation = item.Metadata.GetItemHttpDate() ?? GetCreationTime(item.Value) ?? Schedulers.ThreadPool.Now;

                        // With no ttl the remaining time is computed from TimeSpan.MaxValue, so
                        // the logged figure is only meaningful when a TTL exists.
                        _log.DebugFormat("ENTITY_CACHE_HIT: {0} (Creation {1}, {2} left)", Query.Uri, creation, (ttl ?? TimeSpan.MaxValue) - (Schedulers.ThreadPool.Now - creation));
                        gotResponse = true;
                    },
                    onAnyCompleted: () =>
                    {
                        if (!gotResponse)
                        {
                            _log.DebugFormat("ENTITY_CACHE_MISS: {0}", Query.Uri);
                        }
                    }).AsAsyncValue();
            }

            // On a miss or stale entry, CacheOnly completes empty; otherwise the source is fetched
            // with keepRunning false, so disposing the subscription cancels that fetch.
            return _coordinator.Observe(sourceEntity.Query, () => cachedEntity.Select(item => item.Value).WhenEmpty(cacheOnly ? Observable.Empty<T>() : FetchOriginalEntity(keepRunning: false)))
                .SynchronizeCachePolicy()
                .Subscribe(observer);
        }

        /// <summary>
        /// With an explicit ttl, age is measured from the item's CreationDate in the cache. Without
        /// one, lifetime comes from HTTP metadata first and then from the entity, and max-age wins
        /// over expires.
        /// </summary>
        private bool IsValidEntry(CacheItem<T> item, TimeSpan? ttl)
        {
            var creationDate = item.CreationDate;

            if (!ttl.HasValue)
            {
                // Time-To-Live is not fixed by the query;
                // We use the entity itself to determine if it's valid.
                var creationTime = item.Metadata.GetItemHttpDate() ?? item.Value.GetEntityDate();
                var maxAge = item.Metadata.GetItemHttpMaxAge() ?? item.Value.GetEntityMaxAge();
                var expires = item.Metadata.GetItemHttpExpires() ?? item.Value.GetEntityExpires();
                // Example: a date with a max-age of five minutes keeps the item valid while it is
                // younger than five minutes, measured from that date rather than the cache
                // insertion time.
                if (creationTime.HasValue && maxAge.HasValue)
                {
                    ttl = maxAge;
                    creationDate = creationTime.Value;
                }
                else if (creationTime.HasValue && expires.HasValue)
                {
                    creationDate = creationTime.Value;

                    // Example: expires thirty minutes after the date gives a thirty-minute ttl; an
                    // expires earlier than the date gives a negative ttl, so the entry is invalid.
                    ttl = (expires.Value.Subtract(creationDate));
                }
                else
                {
                    // For this policy, we consider an entity always valid if we don't
                    // have any information about it's lifetime.
                    return true;
                }
            }

            var age = Schedulers.ThreadPool.Now - creationDate;
            if (!ttl.HasValue)
            {
                return false;
            }
            else
            {
                // Strict comparison: an entry whose age equals its ttl counts as expired.
                return age < ttl.Value;
            }
        }

        private IDisposable NoCachePolicy(IObserver<T> observer)
        {
            // Bypasses the cache read only; the fetched result is still written to the cache by
            // FetchOriginalEntity.
            var output = FetchOriginalEntity();

            if (_log.IsDebugEnabled)
            {
                output = output.Do(_ => _log.DebugFormat("ENTITY_CACHE_BYPASS: {0}", Query.Uri));
            }

            return _coordinator.Observe(sourceEntity.Query, () => output)
                .SynchronizeCachePolicy()
                .Subscribe(observer);
        }

        private IObservable<T> FetchOriginalEntity(bool keepRunning = false)
        {
            var transaction = QueryCacheTransaction.Current;

            IObservable<T> output = Observable.Create<T>(observer =>
                {
                    var sub =
                        sourceEntity.ObserveOn(Schedulers.ThreadPool)
                                    .Do(_ => {
                                        if (_log.IsDebugEnabled)
                                        {
                                            _log.DebugFormat("ENTITY_CACHE_ADD: {0}", Query.Uri);
                                        }
                                    })
                                    .SelectMany(result => CacheService
                                        .AddItemAsync(Query.Uri.ToString(), result, TimeSpan.FromDays(7))
                        .Select(_ => result))
                        .Subscribe(observer);

                    // Returns a do-nothing disposable so an early unsubscribe, such as Take(1) in
                    // CacheAndRefreshPolicy, cannot cut off the pending cache write; the inner
                    // subscription runs on until the source finishes.
                    if (keepRunning)
                    {
                        // The observable will complete after receiving the first result, and it breaks down the chance to
                        // finish to save the entry. This will counter the side effects
                        return Actions.Null.ToDisposable();
                    }

                    return sub;
                });

            if (transaction != null)
            {
                // When a transaction is active, its policy and TTL are applied again to the fetch
                // pipeline.
                output = output.AsAsyncValue().CacheTransaction(transaction.Policy, transaction.TimeToLive);
            }

            return output;
        }
    }
}
