/*
 * Stand-in for the data binding types of Windows.UI.Xaml.Data, not the platform: a value
 * converter, and a binding that holds the path it reads on the data context.
 */
using global::System;

namespace Windows.UI.Xaml.Data
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, string language);

		object ConvertBack(object value, Type targetType, object parameter, string language);
	}

	public class Binding
	{
		public PropertyPath Path { get; set; }
	}
}

namespace Windows.UI.Xaml
{
	public sealed class PropertyPath
	{
		public PropertyPath(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}
}
