/*
 * Thin wrappers over the string null, empty and whitespace checks, plus formatting with the
 * invariant culture, so numbers and format strings give the same text whatever culture the current
 * thread uses.
 */
using System.Globalization;

namespace velneNex.Umbrella
{
	public static class StringExtensions
	{
		/// <summary>
		/// True when the text is neither null nor empty.
		/// </summary>
		public static bool HasValue(this string text)
		{
			return !string.IsNullOrEmpty(text);
		}

		public static bool IsNullOrEmpty(this string text)
		{
			return string.IsNullOrEmpty(text);
		}

		public static bool IsNullOrWhiteSpace(this string text)
		{
			return string.IsNullOrWhiteSpace(text);
		}

		public static string ToStringInvariant(this int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// For example, "{0} ({1})" with a name and a Guid gives the name followed by the Guid in
		/// parentheses.
		/// </summary>
		public static string InvariantCultureFormat(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
