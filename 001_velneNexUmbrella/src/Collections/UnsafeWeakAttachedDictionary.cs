/*
 * Attaches a per-owner dictionary of key to object values, held in a ConditionalWeakTable so the
 * values stay reachable only while the owner is; GetValue, SetValue and CopyValues all create an
 * empty dictionary for an owner on first use.
 */
namespace velneNex.Umbrella.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Diagnostics;
	using velneNex.Umbrella.Extensions;

	public class UnsafeWeakAttachedDictionary<TOwner, TKey>
		where TOwner : class
		where TKey : class
	{
		private readonly ConditionalWeakTable<TOwner, Dictionary<TKey, object>> _instances = new ConditionalWeakTable<TOwner, Dictionary<TKey, object>>();

		public TValue GetValue<TValue>(TOwner owner, TKey key, Func<TValue> defaultSelector = null)
		{
			defaultSelector = defaultSelector ?? Funcs<TValue>.Default;

			// A stored value of another type makes the cast throw InvalidCastException.
			return (TValue)GetValuesForOwner(owner).FindOrCreate(key, () => defaultSelector());
		}

		public void SetValue<TValue>(TOwner owner, TKey key, TValue value)
		{
			GetValuesForOwner(owner)[key] = value;
		}

		private Dictionary<TKey, object> GetValuesForOwner(TOwner owner)
		{
			return _instances.GetValue(owner,
				k => new Dictionary<TKey, object>());
		}

		public void CopyValues(TOwner existingOwner, TOwner newOwner)
		{
			Dictionary<TKey, object> existingValues = GetValuesForOwner(existingOwner);
			Dictionary<TKey, object> newValues = GetValuesForOwner(newOwner);

			// Keys the new owner already has are overwritten; its other keys are kept.
			foreach (TKey key in existingValues.Keys)
			{
				newValues[key] = existingValues[key];
			}
		}
	}
}
