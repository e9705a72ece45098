/*
 * Compares objects by a selected value, using the supplied comparer or the default one. Nulls are
 * handled before the selector runs.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Equality
{
	public class FuncEqualityComparer<T, TValue> : IEqualityComparer<T>
	{
		private readonly Func<T, TValue> _valueSelector;
		private readonly IEqualityComparer<TValue> _valueEqualityComparer;

		public FuncEqualityComparer(Func<T, TValue> valueSelector, IEqualityComparer<TValue> valueEqualityComparer = null)
		{
			_valueSelector = valueSelector;
			_valueEqualityComparer = valueEqualityComparer ?? EqualityComparer<TValue>.Default;
		}

		public bool Equals(T x, T y)
		{
			if (x == null)
			{
				return y == null;
			}

			if (y == null)
			{
				return false;
			}

			var xValue = _valueSelector(x);
			var yValue = _valueSelector(y);

			// A null x value equals only a null y value. A null y value with a non-null x value
			// goes to the comparer.
			if (xValue == null)
			{
				return yValue == null;
			}

			return _valueEqualityComparer.Equals(xValue, yValue);
		}

		public int GetHashCode(T obj)
		{
			if (obj == null)
			{
				return 0;
			}

			var value = _valueSelector(obj);

			// Null objects and null selected values both hash to 0, in line with the null rules in
			// Equals.
			if (value == null)
			{
				return 0;
			}

			return _valueEqualityComparer.GetHashCode(value);
		}
	}
}
