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

		public static bool Empty<T>(this IEnumerable<T> items)
		{
			return !items.Any();
		}

		public static object[] ToObjectArray(this IEnumerable items)
		{
			return items.Cast<object>().ToArray();
		}
	}
}
