/*
 * Shared delegates and small factories for functions.
 */
using System;

namespace velneNex.Umbrella
{
	public static class Funcs
	{
		/// <summary>
		/// Calls the function on the first invocation only, then returns its result.
		/// </summary>
		public static Func<T> CreateMemoized<T>(Func<T> func)
		{
			var gate = new object();
			var hasValue = false;
			var value = default(T);

			return () =>
			{
				lock (gate)
				{
					if (!hasValue)
					{
						value = func();
						hasValue = true;
					}
					return value;
				}
			};
		}
	}

	public static class Funcs<T>
	{
		public static readonly Func<T> Default = () => default(T);
	}

	public static class Funcs<T, U>
	{
		public static readonly Func<T, U> Convert = value => (U)(object)value;
	}
}
