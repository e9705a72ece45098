using System;
using System.Linq;

namespace velneNex.Umbrella
{
	public static class EnumHelper
	{
		public static string[] GetNames<T>()
		{
			return Enum.GetNames(typeof(T));
		}

		/// <summary>
		/// The values, in the order of the names.
		/// </summary>
		public static T[] GetValues<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
		}
	}
}
