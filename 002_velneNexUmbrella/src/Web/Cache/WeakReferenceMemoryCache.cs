/*
 * Keeps cached items in memory behind weak references while holding strong references long enough
 * for them to stay available for at least the time-to-live. Each item is stored together with its
 * insertion time as a single boxed entry. The dictionary holds that entry weakly, and
 * _referenceHolder holds it strongly. A timer scavenges the holder once every time-to-live. After
 * an entry leaves the holder, only garbage collection decides how long it stays readable. Reads
 * run on the read scheduler and writes on the write scheduler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using Umbrella.Threading;
using Timer = Umbrella.Threading.Timer;

namespace velneNex.Umbrella.Web.Cache
{
	public class WeakReferenceMemoryCache : ICacheService
	{
		private readonly IScheduler _readScheduler;
		private readonly IScheduler _writeScheduler;
		private readonly IScheduler _scavengingScheduler;
		private readonly SynchronizedDictionary<string, WeakReference> _cache = new SynchronizedDictionary<string, WeakReference>();
		/// <summary>
		/// Each element pairs an insertion time with the same boxed entry that a WeakReference in
		/// _cache points to.
		/// </summary>
		private readonly List<KeyValuePair<DateTimeOffset, object>> _referenceHolder = new List<KeyValuePair<DateTimeOffset, object>>();

		private readonly TimeSpan _timeToLive;
		private readonly Timer _scavengeTimer;

		[Obsolete("Define the read and write schedulers")]
		public WeakReferenceMemoryCache(IScheduler scavengingScheduler)
			: this(Scheduler.Immediate, Scheduler.Immediate, scavengingScheduler)
		{
		}

		public WeakReferenceMemoryCache(IScheduler readScheduler, IScheduler writeScheduler, IScheduler scavengingScheduler, TimeSpan? timeToLive = null)
		{
			_readScheduler = readScheduler;
			_writeScheduler = writeScheduler;
			_scavengingScheduler = scavengingScheduler;

			// With the default of 60 s the timer ticks at 60 s, 120 s and so on. An entry added at
			// 5 s is 65 s old by its deadline, so it survives the 60 s tick and is released at the
			// 120 s tick.
			_timeToLive = timeToLive ?? TimeSpan.FromSeconds(60);
			_scavengeTimer = new Timer(ScavengeInternal, null, _timeToLive, _timeToLive);
		}

		public IAsyncValue<CacheItem<TResult>> GetItem<TResult>(string key)
			where TResult : class
		{
			return Observable.Create<CacheItem<TResult>>(
				observable =>
				{
					// A missing key gives null here, and a collected target gives null on the next
					// line.
					var valueOrRef = _cache.GetValueOrDefault(key);
					var value = valueOrRef.SelectOrDefault(r => r.Target);
					if (value != null)
					{
						var cacheEntry = (KeyValuePair<DateTimeOffset, object>)value;
						observable.OnNext(new CacheItem<TResult>(cacheEntry.Key, (TResult)cacheEntry.Value));
					}
					else if (valueOrRef != null)
					{
						// The key exists but its target has been collected, so every dead entry is
						// swept under the write lock, not just this one.
						_cache.Lock.Write(d => d.RemoveKeys(d.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList()));
					}
					// A miss completes without a value.
					observable.OnCompleted();
					return Actions.Null.ToDisposable();
				}
			)
			.SubscribeOn(_readScheduler)
			.AsAsyncValue();
		}

		public IAsyncValue<CacheItem<Stream>> GetStream(string key)
		{
			throw new NotSupportedException();
		}

		public IAsyncValue<Unit> AddStreamAsync(string key, Stream stream, TimeSpan timeToLive)
		{
			throw new NotSupportedException();
		}

		public IAsyncValue<Unit> AddItemAsync<T>(string key, T item, TimeSpan timeToLive)
			where T : class
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					var now = _writeScheduler.Now;
					// The entry is boxed once so that the weak reference and the holder share the
					// very same object; the weak reference stays alive only while the holder keeps
					// it.
					object cacheEntry = new KeyValuePair<DateTimeOffset, object>(now, item);
					_cache[key] = new WeakReference(cacheEntry);

					lock (_referenceHolder)
					{
						_referenceHolder.Add(new KeyValuePair<DateTimeOffset, object>(now, cacheEntry));
					}
				},
				_writeScheduler
			);
		}

		public IAsyncValue<Unit> RemoveItemAsync(string key)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					// Only the dictionary key goes; the holder keeps the entry strongly until it
					// is scavenged.
					_cache.Remove(key);
				},
				_writeScheduler
			);
		}

		public IAsyncValue<Unit> ClearAsync()
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					_cache.Clear();
				},
				_writeScheduler
			);
		}

		public IAsyncValue<Unit> Scavenge()
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					ScavengeInternal(null);
				},
				_scavengingScheduler
			);
		}

		/// <summary>
		/// Called by the timer with null state and by Scavenge. Errors are logged rather than
		/// rethrown, so a failing pass does not escape the timer callback.
		/// </summary>
		private void ScavengeInternal(object dummy)
		{
			try
			{
				lock (_referenceHolder)
				{
					_referenceHolder.Remove(p => p.Key + _timeToLive < _scavengingScheduler.Now.UtcDateTime);
				}
			}
			catch (Exception error)
			{
				this.Log().Error(error);
			}
		}
	}
}
