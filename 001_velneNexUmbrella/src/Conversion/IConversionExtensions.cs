using System;
using System.Globalization;

namespace velneNex.Umbrella.Conversion
{
	/// <summary>
	/// Converts values with the first of its strategies that accepts them.
	/// </summary>
	public interface IConversionExtensions
	{
		ConversionExtensionPoint Conversion(object value);

		T To<T>(ConversionExtensionPoint extensionPoint, CultureInfo culture = null);

		object To(ConversionExtensionPoint extensionPoint, Type type, CultureInfo culture = null);

		/// <summary>
		/// Adds a strategy that is asked before the others.
		/// </summary>
		void RegisterStrategy(IConversionStrategy strategy);

		/// <summary>
		/// Adds a strategy that is asked after the others.
		/// </summary>
		void RegisterFallbackStrategy(IConversionStrategy strategy);
	}
}
