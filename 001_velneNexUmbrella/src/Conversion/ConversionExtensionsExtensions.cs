/*
 * Chainable shortcuts over IConversionExtensions: each registration returns the same instance, and
 * To<T> casts the untyped conversion result.
 */
using System;
using System.Globalization;

namespace velneNex.Umbrella.Conversion
{
	public static class ConversionExtensionsExtensions
	{
		public static IConversionExtensions RegisterCustomStrategy<TFrom, TTo>(this IConversionExtensions conversionExtensions, Func<TFrom, TTo> conversion)
		{
			conversionExtensions.RegisterStrategy(new CustomCulturelessConversionStrategy<TFrom, TTo>(conversion));
			return conversionExtensions;
		}

		public static IConversionExtensions RegisterFallbackStrategy<T>(this IConversionExtensions conversionExtensions)
			where T : IConversionStrategy, new()
		{
			conversionExtensions.RegisterFallbackStrategy(new T());
			return conversionExtensions;
		}

		public static T To<T>(this IConversionExtensions conversionExtensions, ConversionExtensionPoint extensionPoint, CultureInfo culture = null)
		{
			// The cast throws if the result is not a T, and a null result throws when T is a
			// non-nullable value type.
			return (T)conversionExtensions.To(extensionPoint, typeof(T), culture);
		}
	}
}
