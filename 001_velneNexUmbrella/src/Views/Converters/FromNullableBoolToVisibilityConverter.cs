/*
 * Maps a true, false or null value to Visible or Collapsed, and maps a Visibility back to a bool.
 * Null is treated like false, and VisibilityIfTrue chooses which visibility stands for true.
 */
using System;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Views.Converters
{
	/// <summary>
	/// A converter that allow to convert a nullable bool to a specific visibility value.
	/// </summary>
	public class FromNullableBoolToVisibilityConverter : ConverterBase
	{
		#region Constructors
		public FromNullableBoolToVisibilityConverter()
		{
			// With this default, true gives Visible and false or null gives Collapsed.
			VisibilityIfTrue = VisibilityIfTrue.Visible;
		}
		#endregion

		/// <summary>
		/// Gets or sets whether <see cref="Visibility.Visible"/> is associated to a <c>true</c> value, or <see cref="Visibility.Collapsed"/> otherwise.
		/// </summary>
		public VisibilityIfTrue VisibilityIfTrue { get; set; }

		protected override object Convert(object value, Type targetType, object parameter)
		{
			if (parameter != null)
			{
				throw new ArgumentException("This converter does not use any parameters");
			}

			var visibilityIfTrue = VisibilityIfTrue == Converters.VisibilityIfTrue.Collapsed ? Visibility.Collapsed : Visibility.Visible;
			// The false visibility is always the opposite of the true one.
			var visibilityIfFalse = visibilityIfTrue == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

			if (value != null && !(value is bool))
			{
				throw new ArgumentException("Value should either be null or of type bool");
			}

			// With the default, null or false gives Collapsed. With VisibilityIfTrue set to
			// Collapsed, null gives Visible.
			return (bool?)value == true ? visibilityIfTrue : visibilityIfFalse;
		}

		protected override object ConvertBack(object value, Type targetType, object parameter)
		{
			// A null value returns null before the parameter is checked, so a null value never
			// throws.
			if (value == null)
			{
				return null;
			}

			if (parameter != null)
			{
				throw new ArgumentException("This converter does not use any parameters");
			}

			var visibilityIfTrue = VisibilityIfTrue == Converters.VisibilityIfTrue.Collapsed ? Visibility.Collapsed : Visibility.Visible;
			// Throws InvalidCastException when the value is not a Visibility.
			var visibility = (Visibility)value;

			// With the default, Visible gives true and Collapsed gives false.
			return visibilityIfTrue.Equals(visibility);
		}
	}
}
