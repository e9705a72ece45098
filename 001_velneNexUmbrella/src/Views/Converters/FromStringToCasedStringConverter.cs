/*
 * Changes a bound string to upper or lower case according to CasingType. Null and blank strings
 * pass through unchanged, and values of any other type are rejected.
 */
using System;
using Windows.UI.Xaml.Data;
using velneNex.Umbrella.Views.Converters;

namespace velneNex.Umbrella.Views.Converters
{
	/// <summary>
	/// A converter that allow to convert a string value to change its casing (upper, lower, etc).
	/// </summary>
	public class FromStringToCasedStringConverter : IValueConverter
	{
		#region Constructors
		public FromStringToCasedStringConverter()
		{
			// Upper case is the default.
			CasingType = CasingType.UpperCase;
		}
		#endregion

		/// <summary>
		/// Gets or sets the current casing type to apply on strings.
		/// </summary>
		public CasingType CasingType { get; set; }

		#region Conversion Methods
		public object Convert(object value, Type targetType, object parameter, string culture)
		{
			if (parameter != null)
			{
				throw new ArgumentException("This converter does not use any parameters");
			}

			var stringValue = value as string;
			// Null is allowed through, but any non-string value throws.
			if (stringValue == null && value != null)
			{
				throw new ArgumentException("Value needs to be a string");
			}

			if (string.IsNullOrWhiteSpace(stringValue))
			{
				// Returns the original value, so null stays null and "  " stays "  ".
				return value;
			}

			// Any CasingType other than LowerCase leads to upper case.
			if (CasingType == CasingType.LowerCase)
			{
				// The parameterless ToLower and ToUpper use the current culture's casing rules.
				return stringValue.ToLower();
			}
			else
			{
				return stringValue.ToUpper();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, string culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
