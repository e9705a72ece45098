/*
 * Pairs a key with a list of items so the group can be enumerated directly and asked whether it
 * has items. Enumeration forwards to Items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace velneNex.Umbrella.Extensions
{
	public class BindableGroup<TKey, TItem> : IBindableGrouping<TKey, TItem>, IGrouping<TKey, TItem>, IEnumerable<TItem>, IEnumerable
	{
		private bool? _hasItems;
		public TKey Key
		{
			get;
			private set;
		}
		public IList<TItem> Items
		{
			get;
			private set;
		}
		public bool HasItems
		{
			get {
				// Evaluates to false when Items is null or has no elements. _hasItems is passed to
				// Lazy.Get by reference as the place that holds the answer.
				return Lazy.Get<bool?>(ref this._hasItems, () => new bool?(this.Items != null && Enumerable.Count(this.Items) > 0)).Value;
			}
		}
		/// <summary>
		/// Starts the group with an empty List, so Items is never null through this constructor.
		/// </summary>
		public BindableGroup(TKey key) : this(key, new List<TItem>())
		{
		}
		public BindableGroup(TKey key, IList<TItem> items)
		{
			this.Key = key;
			this.Items = items;
		}
		public IEnumerator<TItem> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}
		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

}
