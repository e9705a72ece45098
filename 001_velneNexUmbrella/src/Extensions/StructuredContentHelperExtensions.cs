using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Extensions
{
	public static class StructuredContentHelperExtensions
	{
		/// <summary>
		/// The index of the first item equal to the given one, or -1.
		/// </summary>
		public static int IndexOf<T>(this T[] items, T item)
		{
			return Array.IndexOf(items, item);
		}
	}
}
