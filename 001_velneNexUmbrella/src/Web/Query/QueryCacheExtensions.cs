namespace velneNex.Umbrella.Web.Query
{
	using System;
	using System.Linq;
	using System.Reactive;
	using velneNex.Umbrella.Web.Query.Cache;
	using Microsoft.Practices.ServiceLocation;
	using System.Reactive.Concurrency;
	using velneNex.Umbrella.Collections;
	using velneNex.Umbrella.Extensions;

    public static class QueryCacheExtensions
    {
        private static CachePolicy _defaultCachePolicy;

        static QueryCacheExtensions()
        {
            DefaultCachePolicy = CachePolicy.CacheAndRefresh;
            EnableEmptyObservable = true;
        }

        public static CachePolicy DefaultCachePolicy
        {
            set { _defaultCachePolicy = value; }
        }

        public static bool EnableEmptyObservable { get; set; }

        /// <summary>
        /// Extension for IQuery type implementing caching.
        /// Works only for reading (Get..) and after a read has been performed 
        ///    from remote (hit). Read hit on cache is just a mirror of the remote.
        /// Extracts the CreationTime from the response if present
        /// <param name="query">query Object (request).</param>
        /// <param name="timeToLive">Time To Live in cache for a queried item.</param>
        /// </summary>
        public static ICachedQuery Cache(this IQuery query, CachePolicy cachePolicy, TimeSpan timeToLive)
        {
            return new QueryCache(query, timeToLive, cachePolicy);
        }

        internal static IObservable<T> NormalizeCacheQueryEmptyObservable<T>(this IObservable<T> cache, IScheduler scheduler)
        {
            if (!EnableEmptyObservable)
            {
                cache = cache.WhenEmpty(() => AsyncValue.Return(default(T), scheduler));
            }
            return cache;
        }
    }
}
