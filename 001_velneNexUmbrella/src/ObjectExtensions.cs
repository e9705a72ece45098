using System;

namespace velneNex.Umbrella
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// Calls the action with the instance, unless it is null.
		/// </summary>
		public static void Maybe<T>(this T instance, Action<T> action)
			where T : class
		{
			if (instance != null)
			{
				action(instance);
			}
		}

		/// <summary>
		/// Gives the selected value, or the default one when the instance is null.
		/// </summary>
		public static TResult SelectOrDefault<T, TResult>(this T instance, Func<T, TResult> selector, TResult defaultValue = default(TResult))
			where T : class
		{
			return instance == null ? defaultValue : selector(instance);
		}

		/// <summary>
		/// Equals that accepts a null instance.
		/// </summary>
		public static bool SafeEquals<T>(this T instance, T other)
		{
			return Equals(instance, other);
		}
	}
}
