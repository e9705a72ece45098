using System.Collections.Generic;

namespace velneNex.Umbrella.Extensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// Adds the items to the collection one by one.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> destination, IEnumerable<T> source)
		{
			foreach (var item in source)
			{
				destination.Add(item);
			}
		}
	}
}
