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
		/// Gives the selected value, or the default value of its type when the instance is null.
		/// </summary>
		public static TResult Maybe<T, TResult>(this T instance, Func<T, TResult> selector)
			where T : class
		{
			return instance == null ? default(TResult) : selector(instance);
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
		/// The asynchronous form that the selector makes of the given function, or null when the given one is null.
		/// </summary>
		public static Func<IAsyncValue<T>> SelectOrDefault<T>(this Func<T> instance, Func<Func<T>, Func<IAsyncValue<T>>> selector)
		{
			return instance == null ? null : selector(instance);
		}

		/// <summary>
		/// Gives the selected value, or the default one when there is no value.
		/// </summary>
		public static TResult SelectOrDefault<T, TResult>(this T? value, Func<T, TResult> selector, TResult defaultValue = default(TResult))
			where T : struct
		{
			return value.HasValue ? selector(value.Value) : defaultValue;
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
