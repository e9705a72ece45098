/*
 * Accepts only null input and turns it into null, whatever the target type.
 */
using System;
using velneNex.Umbrella.Extensions;
using System.Reactive;

namespace velneNex.Umbrella.Conversion
{
	public class TypeConverterConversionStrategy : IConversionStrategy
	{
		/// <summary>
		/// Any non-null value is refused, so it never takes real values ahead of the enum strategy.
		/// </summary>
		public bool CanConvert(object value, Type type, System.Globalization.CultureInfo culture = null)
		{
			if (value == null)
			{
				return true;
			}
			return false;
		}

		public object Convert(object value, Type type, System.Globalization.CultureInfo culture = null)
		{
			if (value == null)
			{
				return null;
			}
			return value;
		}
	}
}
