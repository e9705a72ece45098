/*
 * Compares objects with the given equality and hash functions, and creates comparers on a selected value.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Equality
{
	public class FuncEqualityComparer<T> : IEqualityComparer<T>
	{
		private readonly Func<T, T, bool> _equals;
		private readonly Func<T, int> _getHashCode;

		public FuncEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
		{
			_equals = equals;
			_getHashCode = getHashCode;
		}

		public static IEqualityComparer<T> Create<TValue>(Func<T, TValue> valueSelector, IEqualityComparer<TValue> valueEqualityComparer = null)
		{
			return new FuncEqualityComparer<T, TValue>(valueSelector, valueEqualityComparer);
		}

		public bool Equals(T x, T y)
		{
			return _equals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return _getHashCode(obj);
		}
	}
}
