/*
 * Converts text to enum values and enum values to display text, matching field names or
 * DescriptionAttribute texts.
 */
using System;
using System.ComponentModel;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Reflection;

namespace velneNex.Umbrella.Conversion
{
	public class EnumConversionStrategy : IConversionStrategy
	{
		/// <summary>
		/// Toward an enum type, it accepts any value whose text FindValue can map to a field. From
		/// an enum value, it accepts only string as the target.
		/// </summary>
		public bool CanConvert(object value, Type type, System.Globalization.CultureInfo culture = null)
		{
			if (type.IsEnum && value != null)
			{
				var enumFieldName = FindValue(type, (value as string) ?? value.ToString());
				return enumFieldName != null;
			}
			else
			{
				return value != null
				&& value.GetType().IsEnum
				&& type == typeof(string);
			}
		}

		public object Convert(object value, Type type, System.Globalization.CultureInfo culture = null)
		{
			if (type.IsEnum)
			{
				var enumFieldName = FindValue(type, (value as string) ?? value.ToString());
				// Parses the field name that FindValue returned, so a matching description text
				// becomes its field.
				return Enum.Parse(type, enumFieldName, true);
			}
			else
			{
				// Enum to text gives the field's Description, or the plain name when that chain
				// yields null.
				var valueName = value.ToString();
				return value
							.Reflection()
							.GetDescriptor(valueName)
							.FindAttribute<DescriptionAttribute>()
							.Maybe(a => a.Description)
							?? valueName;
			}
		}

		/// <summary>
		/// Checks fields in declaration order. A case-sensitive name match returns at once;
		/// otherwise a Description equal to text returns that field's name. A field whose
		/// Description is "?" is remembered and used only when nothing matches, and the last such
		/// field wins.
		/// </summary>
		protected virtual string FindValue(Type enumType, string text)
		{
			System.Reflection.FieldInfo qmarkFieldInfo = null;
			foreach (var enumField in enumType.GetFields())
			{
				if (enumField.Name == text)
				{
					return text;
				}
				else if (enumField.GetDescriptor().FindAttribute<DescriptionAttribute>().Maybe(a => a.Description == text))
				{
					return enumField.Name;
				}
				else if (enumField.GetDescriptor().FindAttribute<DescriptionAttribute>().Maybe(a => a.Description == "?"))
				{
					qmarkFieldInfo = enumField;
				}
			}
			return qmarkFieldInfo.Maybe(item => item.Name);
		}
	}
}
