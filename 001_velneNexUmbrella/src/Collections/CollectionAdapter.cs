/*
 * Presents an ICollection of T as an ICollection of U: reads convert with To, writes with From.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Collections
{
	/// <summary>
	/// Holds no items: every call goes to Target, so a change made through either side shows in the
	/// other at once.
	/// </summary>
	public class CollectionAdapter<T, U> : ICollection<U>
	{
		/// <summary>
		/// Contains and Remove pass From(item) to Target, so From must give a value that Target's
		/// equality matches.
		/// </summary>
		public CollectionAdapter(ICollection<T> target, Func<U, T> from, Func<T, U> to)
		{
			Target = target;
			From = from;
			To = to;
		}

		protected ICollection<T> Target { get; private set; }

		protected Func<U, T> From { get; private set; }

		protected Func<T, U> To { get; private set; }

		public int Count
		{
			get { return Target.Count; }
		}

		public bool IsReadOnly
		{
			get { return Target.IsReadOnly; }
		}

		public void Add(U item)
		{
			Target.Add(From(item));
		}

		public void Clear()
		{
			Target.Clear();
		}

		public bool Contains(U item)
		{
			return Target.Contains(From(item));
		}

		public void CopyTo(U[] array, int arrayIndex)
		{
			foreach (var item in Target)
			{
				// Writes the items in order from arrayIndex, so three items with arrayIndex 2 fill
				// array[2], array[3] and array[4].
				array[arrayIndex++] = To(item);
			}
		}

		public bool Remove(U item)
		{
			return Target.Remove(From(item));
		}

		public IEnumerator<U> GetEnumerator()
		{
			// Converts lazily, so To runs again for each item on every enumeration.
			return Target.Select(To).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
