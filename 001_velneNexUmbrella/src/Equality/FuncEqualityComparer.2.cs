/*
 * Non-generic entry point that forwards to FuncEqualityComparer<T>.Create, building an equality
 * comparer from a value selector and optionally a comparer for the selected value.
 */
namespace velneNex.Umbrella.Equality
{
	using System;
	using System.Collections.Generic;

	public class FuncEqualityComparer
	{
		public static IEqualityComparer<T> Create<T, TValue>(Func<T, TValue> valueSelector)
		{
			return FuncEqualityComparer<T>.Create(valueSelector);
		}

		public static IEqualityComparer<T> Create<T, TValue>(Func<T, TValue> valueSelector, IEqualityComparer<TValue> valueEqualityComparer)
		{
			return FuncEqualityComparer<T>.Create(valueSelector, valueEqualityComparer);
		}
	}
}
