/*
 * Keeps objects in memory only weakly. Each added item is wrapped in a ReferenceHolder that the
 * dictionary reaches through a WeakReference, while a separate list holds the same holder
 * strongly. A timer, or a call to Scavenge, drops holders older than the time-to-live from that
 * list. After that the garbage collector may reclaim them, and reads stop finding them. Reads,
 * writes and scavenging run on their own injected schedulers, and streams are not supported.
 */
namespace velneNex.Umbrella.Web.Cache
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Threading;
    using velneNex.Umbrella.Collections;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Web.Query;
    using velneNex.Umbrella.Web.Query.Cache;

    public class WeakReferenceMemoryCache : ICacheService
    {
        private readonly IScheduler _readScheduler;
        private readonly IScheduler _writeScheduler;
        private readonly IScheduler _scavengingScheduler;
        private readonly TimeSpan _timeToLive;
        private readonly Timer _scavengeTimer;
        private readonly SynchronizedDictionary<string, WeakReference> _cache = new SynchronizedDictionary<string, WeakReference>();

        /// <summary>
        /// Strong references that keep holders reachable until they are scavenged. The list is
        /// locked because the timer callback runs on a thread-pool thread.
        /// </summary>
        private readonly List<ReferenceHolder> _referenceHolder = new List<ReferenceHolder>();

		public WeakReferenceMemoryCache(
			IScheduler readScheduler,
            IScheduler writeScheduler,
            IScheduler scavengingScheduler,
            TimeSpan? timeToLive = null)
        {
            _readScheduler = readScheduler;
            _writeScheduler = writeScheduler;
            _scavengingScheduler = scavengingScheduler;
            _timeToLive = timeToLive ?? TimeSpan.FromSeconds(60);
            // The timer first ticks after one TTL and then every TTL. With 60 s, a holder added
            // just after a tick is under 60 s old at the next tick, so it goes only at the
            // following one, about 120 s after it was added.
            _scavengeTimer = new Timer(ScavengeInternal, null, _timeToLive, _timeToLive);
        }

        public IAsyncValue<CacheItem<TResult>> GetItem<TResult>(string key)
            where TResult : class
        {
            return Observable.Create<CacheItem<TResult>>(observer =>
                {
                    // Emits at most one item and then completes. A missing key or a collected
                    // target gives an empty sequence.
                    var value = _cache.GetValueOrDefault(key);
                    var item = value.SelectOrDefault(r => r.Target);
                    if (item != null)
                    {
                        var reference = (ReferenceHolder)item;
                        // Metadata is not kept by this cache, so it is returned as null.
                        observer.OnNext(new CacheItem<TResult>(key, reference.CreationDate, (TResult)reference.Value, null));
                    }
                    else if (value != null)
                    {
                        // The key exists but its holder was collected, so every dead weak
                        // reference, not just this key's, is purged under the dictionary's write
                        // lock.
                        _cache.Lock.Write(d => d.RemoveKeys(d.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList()));
                    }

                    observer.OnCompleted();

                    return Actions.Null.ToDisposable();
                })
                .SubscribeOn(_readScheduler)
                .AsAsyncValue();
        }

        public IAsyncValue<CacheItem<Stream>> GetStream(string key)
        {
            throw new NotSupportedException();
        }

        public IAsyncValue<Unit> AddStreamAsync(string key, Stream stream, TimeSpan timeToLive, CacheMetadata[] metadata = null)
        {
            throw new NotSupportedException();
        }

        public IAsyncValue<Unit> AddItemAsync<T>(string key, T item, TimeSpan timeToLive, CacheMetadata[] metadata = null) where T : class
        {
			return AsyncValue.DeferredStart(() =>
            {
                // Uses the creation time the entity reports, or else the write scheduler's clock.
                // Scavenging ages the holder's first timestamp, not this one.
                var creationDate = EntityCache<T>.GetCreationTime(item) ?? _writeScheduler.Now;

                var reference = new ReferenceHolder(_writeScheduler.Now, creationDate, item);

                // Overwriting a key leaves the previous holder in the list until it ages out.
                _cache[key] = new WeakReference(reference);

                lock (_referenceHolder)
                {
                    _referenceHolder.Add(reference);
                }
            }, _writeScheduler);
        }

        public IAsyncValue<Unit> RemoveItemAsync(string key)
        {
			// Removes only the dictionary entry. As with ClearAsync, the holder stays strongly
			// referenced until it is scavenged.
			return AsyncValue.DeferredStart(() => { _cache.Remove(key); }, _writeScheduler);
		}

        public IAsyncValue<Unit> ClearAsync()
        {
            return AsyncValue.DeferredStart(() => _cache.Clear(), _writeScheduler);
        }

        public IAsyncValue<Unit> Scavenge()
        {
            return AsyncValue.DeferredStart(() => ScavengeInternal(null), _scavengingScheduler);
        }

        private void ScavengeInternal(object dummy)
        {
            try
            {
                lock (_referenceHolder)
                {
                    // Drops holders whose write time plus TTL lies before the current time. For
                    // example, a holder stamped 10:00:00 with a 60 s TTL goes at the first
                    // scavenge after 10:01:00.
                    _referenceHolder.Remove(p => p.WeakRefenceTimeStamp + _timeToLive < _scavengingScheduler.Now.UtcDateTime);
                }
            }
            catch (Exception e)
            {
                // The error is logged, not rethrown, so a failure does not escape the timer
                // callback.
                this.Log().Error("Error Internal scavenging", e);
            }
        }

        private class ReferenceHolder
        {
            public ReferenceHolder(DateTimeOffset timestamp, DateTimeOffset creationDate, object value)
            {
                WeakRefenceTimeStamp = timestamp;
                CreationDate = creationDate;
                Value = value;
            }

            public object Value { get; private set; }

            public DateTimeOffset WeakRefenceTimeStamp { get; private set; }

            public DateTimeOffset CreationDate { get; private set; }
        }
    }
}
