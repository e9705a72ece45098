/*
 * Wraps an IDictionary so that every member runs inside the lock of a Synchronizable wrapper.
 * Lookups go through Lock.Read and changes go through Lock.Write. Keys, Values and the enumerator
 * copy the contents into a list while the lock is held, so callers iterate a snapshot that later
 * writes do not touch. The Lock property exposes the same lock, so callers can group several
 * dictionary calls into one locked step.
 */
namespace velneNex.Umbrella.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using velneNex.Umbrella.Decorator;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Threading;

    /// <summary>
    /// Acts as a thread safe IDictionary.
    /// </summary>
    /// <typeparam name="TKey">the key type</typeparam>
    /// <typeparam name="TValue">the value type</typeparam>
    public class SynchronizedDictionary<TKey, TValue> : Decorator<IDictionary<TKey, TValue>>
        , IDictionary<TKey, TValue>, ISynchronizable<IDictionary<TKey, TValue>>
    {
        /// <summary>
        /// Wraps the same dictionary that is passed to the base decorator; every member reaches
        /// that dictionary through this wrapper's Lock.
        /// </summary>
        private readonly Synchronizable<IDictionary<TKey, TValue>> target;

        public SynchronizedDictionary(IDictionary<TKey, TValue> target)
            : base(target)
        {
            this.target = new Synchronizable<IDictionary<TKey, TValue>>(target);
        }

        /// <summary>
        /// Defaults to an empty Dictionary, so keys are compared with the default equality
        /// comparer.
        /// </summary>
        public SynchronizedDictionary()
            : this(new Dictionary<TKey,TValue>())
        {
        }

        public SynchronizedDictionary(IEqualityComparer<TKey> comparer)
            : this(new Dictionary<TKey,TValue>(comparer))
        {
        }

        #region IDictionary<TKey,TValue> Members

        public void Add(TKey key, TValue value)
        {
            this.Lock.Write(item => item.Add(key, value));
        }

        public bool ContainsKey(TKey key)
        {
            return this.Lock.Read(item => item.ContainsKey(key));
        }

        public ICollection<TKey> Keys
        {
            get { return this.Lock.Read(item => item.Keys.ToList()); }
        }

        public bool Remove(TKey key)
        {
            return this.Lock.Write(item => item.Remove(key));
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // An out parameter cannot be captured by a lambda, so the locked call writes into this
            // local and the value is copied out afterwards; for a missing key it stays
            // default(TValue).
            TValue tempValue = default(TValue);
            bool result = this.Lock.Read(item => item.TryGetValue(key, out tempValue));
            value = tempValue;
            return result;
        }

        public ICollection<TValue> Values
        {
            get { return this.Lock.Read(item => item.Values.ToList()); }
        }

        public TValue this[TKey key]
        {
            get { return this.Lock.Read(item => item[key]); }
            set { this.Lock.Write(item => item[key] = value); }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Lock.Write(dec => dec.Add(item));
        }

        public void Clear()
        {
            this.Lock.Write(item => item.Clear());
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return this.Lock.Read(dec => dec.Contains(item));
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // CopyTo only reads the dictionary, so it takes the read lock even though it fills the
            // caller's array.
            this.Lock.Read(item => item.CopyTo(array, arrayIndex));
        }

        public int Count
        {
            get { return this.Lock.Read(item => item.Count); }
        }

        public bool IsReadOnly
        {
            get { return this.Lock.Read(item => item.IsReadOnly); }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return this.Lock.Write(dec => dec.Remove(item));
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The snapshot is taken inside the read lock, so enumeration never sees the dictionary
            // change part way; the enumerator itself then runs without the lock.
            return this.Lock.Read(item => item.ToList().GetEnumerator());
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Routes the non-generic enumerator through the generic one, so both return the same
            // snapshot.
            return (this as IEnumerable<KeyValuePair<TKey, TValue>>).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// A copy of the entries, taken under the lock.
        /// </summary>
        public KeyValuePair<TKey, TValue>[] ToArrayLocked()
        {
            return this.Lock.Read(item => item.ToArray());
        }

        #region ISynchronizable<IDictionary<TKey,TValue>> Members

        /// <summary>
        /// Gets the lock object.
        /// </summary>
        /// <value>The lock object.</value>
        public ISynchronizableLock<IDictionary<TKey, TValue>> Lock
        {
            // A caller can pass its own delegate to this lock to run several dictionary calls as
            // one locked step, in the same way each member here runs a single call.
            get
            {
                return this.target.Lock;
            }
        }
        #endregion
    }
}
