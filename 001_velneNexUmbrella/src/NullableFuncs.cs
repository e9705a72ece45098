/*
 * Cached delegates between T and T?; FromNullable turns null into default(T).
 */
using System;

namespace velneNex.Umbrella
{
	public static class NullableFuncs<T>
		where T : struct
	{
		public static readonly Func<T?, T> FromNullable = item => item.GetValueOrDefault();
		public static readonly Func<T, T?> ToNullable = item => item;
	}
}
