/*
 * Adapts the binding interface to a simpler pair of protected methods that take no culture.
 * Subclasses must implement Convert, and may override ConvertBack when they support two-way
 * bindings.
 */
using System;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Views.Converters
{
	/// <summary>
	/// A base class that allow converting values between two types.
	/// </summary>
	public abstract class ConverterBase : IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, string culture)
		{
			// The culture argument is dropped here, so subclasses cannot format by culture.
			return Convert(value, targetType, parameter);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, string culture)
		{
			return this.ConvertBack(value, targetType, parameter);
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		protected abstract object Convert(object value, Type targetType, object parameter);

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		protected virtual object ConvertBack(object value, Type targetType, object parameter)
		{
			// Any subclass that does not override this throws whenever a binding writes a value
			// back.
			throw new NotSupportedException();
		}
	}
}
