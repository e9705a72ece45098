/*
 * Lazy-initialisation helpers that fill a ref field on first read and return the stored value
 * after that.
 */
using System;

namespace velneNex.Umbrella
{
	public static class Lazy
	{
		public static T Get<T>(ref T value, Func<T> factory)
		{
			// For a non-nullable value type this test is never true, so the factory never runs.
			if (value == null)
				value = factory();

			return value;
		}

		public static T Get<T>(ref T value)
		{
			return Get(ref value, () => default(T));
		}

		/// <summary>
		/// Populates the target reference with a new instance if needed and then returns it
		/// </summary>
		public static T FindOrCreate<T>(ref T value)
			where T : new()
		{
			return Get(ref value, () => default(T) != null ? default(T) : new T());
		}
	}
}
