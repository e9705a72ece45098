using System;
using System.Collections.Generic;

namespace velneNex.Umbrella
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Gets the value of the key, or adds the one the factory creates and returns it.
		/// </summary>
		public static TValue FindOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, Func<TValue> factory)
		{
			TValue value;
			if (!items.TryGetValue(key, out value))
			{
				value = factory();
				items[key] = value;
			}
			return value;
		}

		/// <summary>
		/// Gets the value of the key, or the default value when the key is missing.
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			return items.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void RemoveKeys<TKey, TValue>(this IDictionary<TKey, TValue> items, IEnumerable<TKey> keys)
		{
			foreach (var key in keys)
			{
				items.Remove(key);
			}
		}
	}
}
