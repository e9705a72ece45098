/*
 * Wraps an ICollection and forwards each member to its Target through virtual members.
 */
using System.Collections;
using System.Collections.Generic;

namespace velneNex.Umbrella.Collections
{
	/// <summary>
	/// A subclass overrides only the members it changes, and the rest still pass to Target.
	/// </summary>
	public class CollectionDecorator<T> : ICollection<T>
	{
		/// <summary>
		/// Leaves Target null, so it must be set before any other member is used.
		/// </summary>
		public CollectionDecorator()
		{
		}

		public CollectionDecorator(ICollection<T> target)
		{
			Target = target;
		}

		/// <summary>
		/// Can be swapped at any time, and later calls then go to the new collection.
		/// </summary>
		public virtual ICollection<T> Target { get; set; }

		public virtual int Count
		{
			get { return Target.Count; }
		}

		public virtual bool IsReadOnly
		{
			get { return Target.IsReadOnly; }
		}

		public virtual void Add(T item)
		{
			Target.Add(item);
		}

		public virtual void Clear()
		{
			Target.Clear();
		}

		public virtual bool Contains(T item)
		{
			return Target.Contains(item);
		}

		public virtual void CopyTo(T[] array, int arrayIndex)
		{
			Target.CopyTo(array, arrayIndex);
		}

		public virtual bool Remove(T item)
		{
			return Target.Remove(item);
		}

		public virtual IEnumerator<T> GetEnumerator()
		{
			return Target.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Goes through the virtual GetEnumerator, so an override also applies to non-generic
			// enumeration.
			return GetEnumerator();
		}
	}
}
