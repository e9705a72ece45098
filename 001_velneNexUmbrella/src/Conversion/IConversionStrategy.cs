using System;
using System.Globalization;

namespace velneNex.Umbrella.Conversion
{
	/// <summary>
	/// One way of converting a value to a type.
	/// </summary>
	public interface IConversionStrategy
	{
		bool CanConvert(object value, Type type, CultureInfo culture = null);

		object Convert(object value, Type type, CultureInfo culture = null);
	}
}
