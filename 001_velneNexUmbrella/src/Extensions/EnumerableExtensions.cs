using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Extensions
{
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
			{
				action(item);
			}
		}

		/// <summary>
		/// Enumerates the items, for what enumerating them does.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> items)
		{
			foreach (var item in items)
			{
			}
		}

		/// <summary>
		/// The items that are not null.
		/// </summary>
		public static IEnumerable<T> Trim<T>(this IEnumerable<T> items)
			where T : class
		{
			return items.Where(item => item != null);
		}

		public static bool Empty<T>(this IEnumerable<T> items)
		{
			return !items.Any();
		}

		public static bool None<T>(this IEnumerable<T> items)
		{
			return !items.Any();
		}

		public static bool None<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			return !items.Any(predicate);
		}

		/// <summary>
		/// Adds the item unless the collection already holds it.
		/// </summary>
		public static void AddDistinct<T>(this ICollection<T> items, T item)
		{
			if (!items.Contains(item))
			{
				items.Add(item);
			}
		}

		/// <summary>
		/// The items, or none when they are null.
		/// </summary>
		public static IEnumerable<T> Safe<T>(this IEnumerable<T> items)
		{
			return items ?? Enumerable.Empty<T>();
		}

		public static IEnumerable<T> Concat<T>(this IEnumerable<T> items, T item)
		{
			return items.Concat(new[] { item });
		}

		/// <summary>
		/// Removes the items that match the predicate.
		/// </summary>
		public static int Remove<T>(this ICollection<T> items, Func<T, bool> predicate)
		{
			var removed = items.Where(predicate).ToArray();
			foreach (var item in removed)
			{
				items.Remove(item);
			}
			return removed.Length;
		}

		/// <summary>
		/// Runs all the actions at once, and completes when they all have.
		/// </summary>
		public static global::System.Threading.Tasks.Task RunAll(this IEnumerable<ActionAsync> actions, global::System.Threading.CancellationToken ct)
		{
			return global::System.Threading.Tasks.Task.WhenAll(actions.Select(action => action(ct)));
		}

		public static object[] ToObjectArray(this IEnumerable items)
		{
			return items.Cast<object>().ToArray();
		}
	}
}
