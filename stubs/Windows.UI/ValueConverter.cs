/*
 * Stand-in for the data binding types of Windows.UI.Xaml.Data, not the platform: a value
 * converter.
 */
using global::System;

namespace Windows.UI.Xaml.Data
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, string language);

		object ConvertBack(object value, Type targetType, object parameter, string language);
	}
}
