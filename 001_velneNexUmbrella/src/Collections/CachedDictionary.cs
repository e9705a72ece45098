/*
 * Wraps a Dictionary in an IDictionary whose entries carry a last-use time stamp, and a periodic
 * Rx timer removes entries that have not been used for entryTimeout. Adding or setting a value
 * stamps the entry from the scavenging scheduler's clock, and so do the reads Touch, TryGetValue
 * and the indexer getter. The timer runs only while the cache holds entries: Add starts it on the
 * first entry, and Remove stops it when the last one goes, including removals made by the timer
 * itself. Dispose ends the timer and makes later calls throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Collections
{
    public class CachedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable
    {
        /// <summary>
        /// Supplies both the timer ticks and the Now used for time stamps, so expiry follows this
        /// scheduler's clock rather than the system clock.
        /// </summary>
        private readonly IScheduler _scavengingScheduler;
        private readonly TimeSpan _scavengingInterval;
        private readonly TimeSpan _entryTimeout;
        /// <summary>
        /// Caps removals per tick, and expired entries left over wait for later ticks.
        /// </summary>
        private readonly int _maxDeletePerPeriod;
        
        /// <summary>
        /// Holds the current timer subscription, and its IsDisposed state also serves as the
        /// cache's disposed flag.
        /// </summary>
        private readonly SerialDisposable _subscription = new SerialDisposable();
        private readonly Dictionary<TKey, DictionaryEntry> _dictionary = new Dictionary<TKey, DictionaryEntry>();
        private readonly object _gate = new object();
        
        public CachedDictionary(IScheduler scavengingScheduler, TimeSpan scavengingInterval, TimeSpan entryTimeout, int maxDeletePerPeriod)
        {
            _scavengingScheduler = scavengingScheduler;
            _scavengingInterval = scavengingInterval;
            _entryTimeout = entryTimeout;
            _maxDeletePerPeriod = maxDeletePerPeriod;
        }

        /// <summary>
        /// Once Dispose has disposed _subscription, every member that calls this throws
        /// ObjectDisposedException.
        /// </summary>
        private void CheckDisposed()
        {
            if (_subscription.IsDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }
        }

        private void InitScavenging()
        {
            // Assigning to the SerialDisposable disposes any previous timer, so only one runs.
            // Each tick becomes the cutoff Now minus _entryTimeout: with Now at 100 s and a 30 s
            // timeout, entries stamped at 70 s or earlier count as expired.
            _subscription.Disposable = Observable.Interval(_scavengingInterval, _scavengingScheduler)
                .Select(_ => _scavengingScheduler.Now - _entryTimeout)
                .Subscribe(minTime =>
                {
                    TKey[] keys;
                    lock (_gate)
                    {
                        // Keys are copied into an array before any removal, so the dictionary is
                        // not changed while LINQ enumerates it. With a cap of 5 and 8 expired
                        // entries, 5 go now and 3 go on the next tick.
                        keys = _dictionary
                            .Where(kvp => kvp.Value.DateTime <= minTime)
                            .Select(kvp => kvp.Key)
                            .Take(_maxDeletePerPeriod)
                            .ToArray();
                        foreach (TKey key in keys)
                        {
                            // Remove re-enters _gate, which is allowed because Monitor locks are
                            // reentrant, and it stops the timer if this empties the cache.
                            Remove(key);
                        }
                    }
                }, ex => { });
        }

        private void StopScavenging()
        {
            // Assigning null disposes the running timer but leaves the SerialDisposable itself
            // undisposed, so CheckDisposed still passes and a later Add can restart the timer.
            _subscription.Disposable = null;
        }

        /// <summary>
        /// Updates the time stamp used in the expiry test.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the entry was found and updated; <c>false</c> if the key was not found.
        /// </returns>
        public bool Touch(TKey key)
        {
            CheckDisposed();
            lock (_gate)
            {
                DictionaryEntry entry;
                if (_dictionary.TryGetValue(key, out entry))
                {
                    // Only the stamp is refreshed, and an unknown key returns false without being
                    // added.
                    entry.DateTime = _scavengingScheduler.Now;
                    return true;
                }
            }
            return false;
        }

        #region IEnumerable<KeyValuePair<TKey, TValue>>
        
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            CheckDisposed();
            lock (_gate)
            {
                return _dictionary
                    .Select(kvp =>
                    {
                        return new KeyValuePair<TKey, TValue>(kvp.Key, kvp.Value.Value);
                    })
                    .ToList()
                    .GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<KeyValuePair<TKey, TValue>>

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            CheckDisposed();
            lock (_gate)
            {
                _dictionary.Clear();
            }
        }

        /// <summary>
        /// Matches on the key only; the value in item is not compared.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Remove(item.Key);
        }

        public int Count
        {
            get
            {
                CheckDisposed();
                lock (_gate)
                {
                    return _dictionary.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IDictionary<TKey, TValue>
        
        public bool ContainsKey(TKey key)
        {
            CheckDisposed();
            lock (_gate)
            {
                return _dictionary.Keys.Contains(key);
            }
        }

        public void Add(TKey key, TValue value)
        {
            CheckDisposed();
            lock (_gate)
            {
                // Checked before inserting, so the timer starts only when the cache goes from
                // empty to non-empty. A duplicate key throws from Dictionary.Add before the timer
                // is touched.
                bool wasEmpty = !_dictionary.Keys.Any();
                _dictionary.Add(key, new DictionaryEntry { DateTime = _scavengingScheduler.Now, Value = value });
                if (wasEmpty)
                {
                    InitScavenging();
                }
            }
        }

        public bool Remove(TKey key)
        {
            CheckDisposed();
            lock (_gate)
            {
                bool r = _dictionary.Remove(key);
                // Runs even when the key was absent, so the timer stays off whenever the cache is
                // empty.
                if (!_dictionary.Keys.Any())
                {
                    StopScavenging();
                }
                return r;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            CheckDisposed();
            lock (_gate)
            {
                DictionaryEntry entry;
                if (_dictionary.TryGetValue(key, out entry))
                {
                    // Reading through TryGetValue counts as use and postpones expiry, which
                    // ContainsKey does not.
                    entry.DateTime = _scavengingScheduler.Now;
                    value = entry.Value;
                    return true;
                }
            }
            value = default(TValue);
            return false;
        }

        public TValue this[TKey key]
        {
            get
            {
                CheckDisposed();
                lock (_gate)
                {
                    // A missing key throws KeyNotFoundException from the inner dictionary.
                    DictionaryEntry entry = _dictionary[key];
                    entry.DateTime = _scavengingScheduler.Now;
                    return entry.Value;
                }
            }
            set
            {
                CheckDisposed();
                lock (_gate)
                {
                    // An existing key is updated in place with a fresh stamp. A new key falls
                    // through to Add, which also starts the timer if the cache was empty.
                    if (ContainsKey(key))
                    {
                        var entry = _dictionary[key];
                        entry.Value = value;
                        entry.DateTime = _scavengingScheduler.Now;
                        return;
                    }
                    Add(key, value);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                CheckDisposed();
                lock (_gate)
                {
                    // Returns a copy of the inner dictionary's keys taken under the lock.
                    return _dictionary.Keys.ToList();
                }
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                CheckDisposed();
                lock (_gate)
                {
                    // ToList copies the values, so the result is a snapshot that later changes to
                    // the cache do not affect.
                    return _dictionary.Values
                        .Select(entry => entry.Value)
                        .ToList();
                }
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _subscription.Dispose();
        }

        #endregion

        /// <summary>
        /// A class rather than a struct, so an entry fetched from the dictionary can have its
        /// DateTime and Value changed in place.
        /// </summary>
        private class DictionaryEntry
        {
            public DateTimeOffset DateTime;
            public TValue Value;
        }
    }
}
