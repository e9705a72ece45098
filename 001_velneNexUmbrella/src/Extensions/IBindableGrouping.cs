/*
 * A LINQ grouping that also exposes its items as an indexable list.
 */
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Extensions
{
	public interface IBindableGrouping<TKey, TItem> : IGrouping<TKey, TItem>
	{
		IList<TItem> Items { get; }

		bool HasItems { get; }
	}
}
