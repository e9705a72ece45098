/*
 * Returns one configured value for null or false input and another for anything true.
 */
using System;
using System.Globalization;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Views.Converters.Legacy
{
	[Legacy("NV0054")]
	public class NullorBoolToCustomValueConverter : IValueConverter
	{
		#region Properties
		public object NullorFalseValue { get; set; }
		public object NotNullorTrueValue { get; set; }
		#endregion

		#region Methods
		public object Convert(object value, Type targetType, object parameter, string culture)
		{
			// Convert.ToBoolean treats nonzero numbers as true and parses "True" or "False". Other
			// strings throw FormatException.
			if (value == null || !System.Convert.ToBoolean(value, CultureInfo.InvariantCulture))
			{
				return NullorFalseValue;
			}
			else
			{
				return NotNullorTrueValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, string culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
