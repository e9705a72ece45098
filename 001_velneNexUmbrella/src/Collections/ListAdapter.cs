/*
 * Presents an IList of T as an IList of U without copying. Reads convert with To, writes convert
 * with From, and positions match the underlying list one to one.
 */
using System;
using System.Collections.Generic;
namespace velneNex.Umbrella.Collections
{
	public class ListAdapter<T, U> : CollectionAdapter<T, U>, IList<U>, ICollection<U>, IEnumerable<U>, System.Collections.IEnumerable
	{
		protected IList<T> Target
		{
			get
			{
				return (IList<T>)base.Target;
			}
		}
		public ListAdapter(IList<T> target, Func<U, T> from, Func<T, U> to) : base(target, from, to)
		{
		}
		public virtual int IndexOf(U item)
		{
			// Finds an item only if From yields a T equal to the stored one.
			return this.Target.IndexOf(base.From(item));
		}
		public void Insert(int index, U item)
		{
			this.Target.Insert(index, base.From(item));
		}
		public void RemoveAt(int index)
		{
			this.Target.RemoveAt(index);
		}
		public U this[int index]
		{
			get
			{
				return base.To(this.Target[index]);
			}
			set
			{
				this.Target[index] = base.From(value);
			}
		}
	}

}
