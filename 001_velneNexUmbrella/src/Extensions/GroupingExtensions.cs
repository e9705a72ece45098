/*
 * Turns groupings into a dictionary from each key to its grouping, stored as the sequence itself.
 * ToDictionary throws on a duplicate or null key.
 */
using System.Collections.Generic;
using System.Linq;
namespace velneNex.Umbrella.Extensions
{
	public static class GroupingExtensions
	{
		public static Dictionary<TKey, IEnumerable<TElement>> ToGroupedDictionary<TKey, TElement>(this IEnumerable<IGrouping<TKey, TElement>> items)
		{
			return items.ToDictionary((IGrouping<TKey, TElement> item) => item.Key, delegate(IGrouping<TKey, TElement> item)
			{
				return (IEnumerable<TElement>)item;
			});
		}
	}

}
