/*
 * Swaps a bound value for one configured value when it is null and for another when it is not. An
 * unset replacement falls back to the target type's default or to the original value.
 */
using System;
using System.Reflection;

namespace velneNex.Umbrella.Views.Converters
{
	/// <summary>
	/// A converter that allow to convert a nullable object to a specific value depending on whether the original value was null or not.
	/// </summary>
	public class FromNullableToDefaultValueConverter : ConverterBase
	{
		#region Constructors
		public FromNullableToDefaultValueConverter()
		{
			ValueIfNull = null;
			ValueIfNotNull = null;
		}
		#endregion

		/// <summary>
		/// Gets or sets the value to set when the original value is a null reference.
		/// Leave this to <c>null</c> to set the default value of its target type, 
		/// <c>null</c> if the target type is not a value type.
		/// </summary>
		public object ValueIfNull { get; set; }

		/// <summary>
		/// Gets or sets the value to set when the original value is not a null reference.
		/// Leave this to <c>null</c> to set the original value.
		/// </summary>
		public object ValueIfNotNull { get; set; }

		protected override object Convert(object value, Type targetType, object parameter)
		{
			if (parameter != null)
			{
				throw new ArgumentException("This converter does not use any parameters");
			}

			if (value == null)
			{
				// When ValueIfNull is unset, an int target yields 0 and a string target yields
				// null.
				return ValueIfNull ?? GetDefaultValue(targetType);
			}
			else
			{
				// When ValueIfNotNull is unset, the original value passes through unchanged.
				return ValueIfNotNull ?? value;
			}
		}

		private static object GetDefaultValue(Type targetType)
		{
			if(!targetType.GetTypeInfo().IsValueType)
			{
				return null;
			}

			// Builds a zero-initialized instance, for example false for bool. For a Nullable
			// target this gives null.
			return Activator.CreateInstance(targetType);
		}
	}
}
