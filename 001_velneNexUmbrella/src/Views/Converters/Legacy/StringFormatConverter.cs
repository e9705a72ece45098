/*
 * Formats a bound value with a pattern taken from the converter parameter, using a culture parsed
 * from the binding's culture name.
 */
using System;
using System.Globalization;
using velneNex.Umbrella.Extensions;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Views.Converters.Legacy
{
	[Legacy("NV0054")]
	public class StringFormatConverter : IValueConverter
	{
		#region Methods
		public object Convert(object value, Type targetType, object parameter, string culture)
		{
			if (parameter == null)
			{
				// When the parameter is missing, a warning is logged and the empty pattern is
				// used, so the result is an empty string.
				this.Log().Warn("You didn't specified the pattern to use for a string format converter. You should specified it using the ConverterParameter.");
				parameter = string.Empty;
			}

			return string.Format(GetFormatProvider(culture), parameter.ToString(), value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, string culture)
		{
			throw new NotSupportedException();
		}

		private static IFormatProvider GetFormatProvider(string culture)
		{
			// An empty culture name, or one that cannot be found, falls back to the current
			// culture.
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
				return CultureInfo.CurrentCulture;
			}
		}
		#endregion
	}
}
