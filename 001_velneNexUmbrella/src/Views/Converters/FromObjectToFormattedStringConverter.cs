/*
 * Formats a bound value into text using one composite format pattern. The pattern comes from
 * StringFormat or from the converter parameter, never from both, and is applied with a culture
 * parsed from the binding's culture name.
 */
using System;
using System.Globalization;
using Windows.UI.Xaml.Data;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Converters
{
	/// <summary>
	/// A converter that allow to convert an object to a string value, with the ability to format the output string.
	/// The format is applied using a <see cref="string.Format"/> like pattern.
	/// </summary>
	public class FromObjectToFormattedStringConverter : IValueConverter
	{
		/// <summary>
		/// Gets the current string formatting to use to output converted values.
		/// </summary>
		public string StringFormat
		{
			get;
			private set;
		}

		#region IValueConverter Methods
		public object Convert(object value, Type targetType, object parameter, string culture)
		{
			// StringFormat has only a private setter, so it is set only from inside this class.
			var stringFormat = StringFormat;
			if (stringFormat.IsNullOrWhiteSpace())
			{
				if (parameter == null)
				{
					// When no format is available, the value's own ToString result is returned.
					return value?.ToString() ?? string.Empty;
				}

				stringFormat = parameter.ToString();

				if (stringFormat == null)
				{
					throw new ArgumentException("No valid string format has been provided to the converter. Please either set the StringFormat property or set the ConverterParameter to a valid string.");
				}
			}
			else if (parameter != null)
			{
				// A format set in both places is rejected rather than one silently winning.
				throw new ArgumentException("Both the StringFormat property and ConverterParameter value were set, while only one can be used at a time.");
			}

			// For example, format "{0:N2}" with value 1234.5 and culture "en-US" gives "1,234.50".
			return string.Format(GetFormatProvider(culture), stringFormat, value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, string culture)
		{
			throw new NotSupportedException();
		}
		#endregion

		private static IFormatProvider GetFormatProvider(string culture)
		{
			// An empty or missing culture name uses the current culture.
			if (string.IsNullOrEmpty(culture))
			{
				return CultureInfo.CurrentCulture;
			}

			try
			{
				return new CultureInfo(culture);
			}
			catch (CultureNotFoundException)
			{
				// An unknown culture name also falls back to the current culture instead of
				// failing the binding.
				return CultureInfo.CurrentCulture;
			}
		}
	}
}
