/*
 * Describes one group by its key, a predicate that chooses which items belong to it, and a
 * Required flag. A null key or null selector is rejected at construction.
 */
using System;
namespace velneNex.Umbrella.Extensions
{
	public class GroupDescriptor<TKey, TItem>
	{
		public Func<TItem, bool> Selector
		{
			get;
			private set;
		}
		public TKey Key
		{
			get;
			private set;
		}
		public bool Required
		{
			get;
			private set;
		}
		/// <summary>
		/// With no selector given, every item matches and the group is not required.
		/// </summary>
		public GroupDescriptor(TKey key) : this(key, (TItem item) => true, false)
		{
		}
		public GroupDescriptor(TKey key, Func<TItem, bool> selector, bool required = false)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (selector == null)
			{
				throw new ArgumentNullException("selector");
			}
			this.Key = key;
			this.Selector = selector;
			this.Required = required;
		}
	}

}
