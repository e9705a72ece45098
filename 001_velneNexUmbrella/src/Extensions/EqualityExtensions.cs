using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Extensions
{
	public static class EqualityExtensions
	{
		public static EqualityExtensionPoint<T> Equality<T>(this T value)
		{
			return new EqualityExtensionPoint<T>(value);
		}

		/// <summary>
		/// True when both sequences have the same length and their items are equal two by two by the comparer.
		/// </summary>
		public static bool Equal(this EqualityExtensionPoint<IEnumerable> point, IEnumerable other, Func<object, object, bool> comparer)
		{
			var left = point.ExtendedValue.Cast<object>().ToList();
			var right = other.Cast<object>().ToList();
			return left.Count == right.Count && left.Zip(right, comparer).All(equal => equal);
		}
	}

	/// <summary>
	/// Equality and hash code of an instance, computed from the fields that a selector gives.
	/// </summary>
	public class EqualityExtensionPoint<T> : ExtensionPoint<T>
	{
		public EqualityExtensionPoint(T value)
			: base(value)
		{
		}

		public bool Equal(object other, Func<T, IEnumerable<object>> fields)
		{
			if (ReferenceEquals(ExtendedValue, other))
			{
				return true;
			}
			if (!(other is T) || other.GetType() != ExtendedValue.GetType())
			{
				return false;
			}
			return fields(ExtendedValue).SequenceEqual(fields((T)other));
		}

		/// <summary>
		/// Equals of the value, which accepts a null value.
		/// </summary>
		public new bool Equals(object other)
		{
			return object.Equals(ExtendedValue, other);
		}

		public int GetHashCode(Func<T, IEnumerable<object>> fields)
		{
			return fields(ExtendedValue).Aggregate(17, (hash, field) => hash * 31 + (field == null ? 0 : field.GetHashCode()));
		}
	}
}
