using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Extensions
{
	public static class TypeExtensions
	{
		/// <summary>
		/// The interfaces that the type implements, directly or through its bases.
		/// </summary>
		public static IEnumerable<Type> GetAllInterfaces(this Type type)
		{
			return type.GetInterfaces();
		}
	}
}
