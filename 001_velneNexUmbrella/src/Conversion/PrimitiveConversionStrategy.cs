/*
 * Converts between primitive types and strings with Convert.ChangeType, unwrapping a Nullable
 * target to its underlying type first.
 */
using System;
using System.Globalization;

namespace velneNex.Umbrella.Conversion
{
	public class PrimitiveConversionStrategy : IConversionStrategy
	{
		public bool CanConvert(object value, Type type, CultureInfo culture = null)
		{
			var underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType != null)
			{
				// value, Nullable<T> does not support IConvertible, and will break ChangeType
				return CanConvert(value, underlyingType, culture);
			}

			// Decimal, DateTime and other non-primitive value types are rejected on either side.
			var targetIsPrimitive = type.IsPrimitive || type == typeof(string);
			var sourceIsPrimitive = IsPrimitive(value);

			return targetIsPrimitive && sourceIsPrimitive;
		}

		private static bool IsPrimitive(object value)
		{
			return value.GetType().IsPrimitive || value is string;
		}

		public object Convert(object value, Type type, CultureInfo culture = null)
		{
			var underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType != null)
			{
				// value, Nullable<T> does not support IConvertible, and will break ChangeType
				return Convert(value, underlyingType, culture);
			}

			// Without a culture the invariant one is used, so "1.5" converted to double gives 1.5
			// whatever the thread's culture.
			return System.Convert.ChangeType(value, type, culture ?? CultureInfo.InvariantCulture);
		}
	}
}
