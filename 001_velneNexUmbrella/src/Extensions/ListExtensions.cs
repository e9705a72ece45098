/*
 * List helpers: a read-only wrapper, views that convert items between two types through a
 * ListAdapter, and adding a non-generic sequence item by item.
 */
using velneNex.Umbrella.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace velneNex.Umbrella.Extensions
{
	public static class ListExtensions
	{
		public static IList<T> AsReadOnly<T>(this IList<T> items)
		{
			return new ReadOnlyCollection<T>(items);
		}
		public static IList<U> Adapt<T, U>(this IList<T> items, Func<U, T> from, Func<T, U> to)
		{
			return new ListAdapter<T, U>(items, from, to);
		}
		public static IList<U> Adapt<T, U>(this IList<T> items)
		{
			// Without explicit converters, both directions use Funcs<,>.Convert.
			return ListExtensions.Adapt<T, U>(items, Funcs<U, T>.Convert, Funcs<T, U>.Convert);
		}
		public static void AddRange(this IList destination, IEnumerable source)
		{
			foreach (object current in source)
			{
				// Items are added one at a time, so a failure partway leaves the earlier ones in
				// destination.
				destination.Add(current);
			}
		}
	}
}
