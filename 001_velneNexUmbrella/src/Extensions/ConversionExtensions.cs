/*
 * Entry points for calls such as value.Conversion().To<T>(). Each is routed to the
 * IConversionExtensions that ExtensionsProvider returns, with DefaultConversionExtensions as its
 * second type argument.
 */
using System;
using velneNex.Umbrella.Conversion;

namespace velneNex.Umbrella.Extensions
{
	public static class ConversionExtensions
	{
		/// <summary>
		/// Fetched from ExtensionsProvider on every access, not kept in a field here.
		/// </summary>
		public static IConversionExtensions Extensions
		{
			get
			{
				return ExtensionsProvider.Get<IConversionExtensions, DefaultConversionExtensions>();
			}
		}

		public static velneNex.Umbrella.Conversion.ConversionExtensionPoint Conversion(this object instance)
		{
			return Extensions.Conversion(instance);
		}

		public static T To<T>(this ConversionExtensionPoint extensionPoint, System.Globalization.CultureInfo culture = null)
		{
			return Extensions.To<T>(extensionPoint, culture);
		}

		public static object To(this ConversionExtensionPoint extensionPoint, Type type, System.Globalization.CultureInfo culture = null)
		{
			return Extensions.To(extensionPoint, type, culture); ;
		}
	}
}
