/*
 * Wraps an IList and forwards the index-based members to it through virtual methods, so subclasses
 * can intercept single list operations.
 */
using System;
using System.Collections.Generic;
namespace velneNex.Umbrella.Collections
{
	public class ListDecorator<T> : CollectionDecorator<T>, IList<T>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable
	{
		public IList<T> TargetList
		{
			get
			{
				// Casts Target, so a Target that is not an IList makes every index-based member
				// throw InvalidCastException.
				return (IList<T>)this.Target;
			}
		}
		public ListDecorator()
		{
		}
		public ListDecorator(IList<T> target) : base(target)
		{
		}
		public virtual int IndexOf(T item)
		{
			return this.TargetList.IndexOf(item);
		}
		public virtual void Insert(int index, T item)
		{
			this.TargetList.Insert(index, item);
		}
		public virtual void RemoveAt(int index)
		{
			this.TargetList.RemoveAt(index);
		}
		public virtual T this[int index]
		{
			get
			{
				return this.TargetList[index];
			}
			set
			{
				this.TargetList[index] = value;
			}
		}
	}

}
