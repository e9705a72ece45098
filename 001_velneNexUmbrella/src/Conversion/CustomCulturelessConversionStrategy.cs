/*
 * Converts TFrom values with a supplied function and ignores the culture argument.
 */
using System;
using System.Globalization;

namespace velneNex.Umbrella.Conversion
{
	public class CustomCulturelessConversionStrategy<TFrom, TTo> : IConversionStrategy
	{
		private readonly Func<TFrom, TTo> _conversion;

		public CustomCulturelessConversionStrategy(Func<TFrom, TTo> conversion)
		{
			_conversion = conversion;
		}

		#region IConversionStrategy Members

		public bool CanConvert(object value, Type type, CultureInfo culture = null)
		{
			// Holds when type is TTo or a subtype of TTo. A null value fails the is check.
			return value is TFrom && typeof(TTo).IsAssignableFrom(type);
		}

		public object Convert(object value, Type type, CultureInfo culture = null)
		{
			// The cast requires value to be a TFrom, which CanConvert checks.
			return _conversion((TFrom)value);
		}

		#endregion
	}
}
