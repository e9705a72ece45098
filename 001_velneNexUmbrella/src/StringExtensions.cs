using System.Globalization;

namespace velneNex.Umbrella
{
	public static class StringExtensions
	{
		public static string InvariantCultureFormat(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
