/*
 * Wraps a delegate from TFrom to TTo as an IConversionStrategy, accepting a value only when it is
 * a TFrom and the requested type is TTo or assignable to it.
 */
namespace velneNex.Umbrella.Conversion
{
	using velneNex.Umbrella.Extensions;
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;

	public class CustomConversionStrategy<TFrom, TTo> : IConversionStrategy
	{
		private readonly Func<TFrom, CultureInfo, TTo> _conversion;

		public CustomConversionStrategy(Func<TFrom, CultureInfo, TTo> conversion)
		{
			_conversion = conversion;
		}

#pragma warning disable 618

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed.")]
		public bool CanConvert(object value, Type type, CultureInfo culture = null)
		{
			return value is TFrom && typeof(TTo).IsAssignableFrom(type);
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed.")]
		public object Convert(object value, Type type, CultureInfo culture = null)
		{
			// No check is made here; a value that is not a TFrom throws on the cast, and culture
			// may be null.
			return _conversion((TFrom)value, culture);
		}

#pragma warning restore 618

	}
}
