/*
 * The forms of ISynchronizableLock calls that wait with no timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using velneNex.Umbrella.Threading;

namespace velneNex.Umbrella.Extensions
{
	public static class SynchronizableLockExtensions
	{
		public static TValue Read<T, TValue>(this ISynchronizableLock<T> synchronizableLock, Func<T, TValue> read)
		{
			return synchronizableLock.Read(Timeout.Infinite, read);
		}

		public static void Read<T>(this ISynchronizableLock<T> synchronizableLock, Action<T> read)
		{
			// The action is wrapped in a function returning true so that the value-returning Read
			// can run it; the true result is discarded.
			synchronizableLock.Read(Timeout.Infinite, instance => { read(instance); return true; });
		}

		public static TValue Write<T, TValue>(this ISynchronizableLock<T> synchronizableLock, Func<T, TValue> write)
		{
			return synchronizableLock.Write(Timeout.Infinite, write);
		}

		public static void Write<T>(this ISynchronizableLock<T> synchronizableLock, Action<T> write)
		{
			// Same wrapping as the Action form of Read, here for a write.
			synchronizableLock.Write(Timeout.Infinite, instance => { write(instance); return true; });
		}

		public static bool Write<T>(this ISynchronizableLock<T> synchronizableLock, Func<T, bool> read, Action<T> write)
		{
			// Passes the read check and the write delegate on unchanged, returning the bool that
			// the lock's own three-argument Write gives.
			return synchronizableLock.Write(Timeout.Infinite, read, write);
		}

		/// <summary>
		/// Gets the value of the key, or adds the one the factory creates, in one locked write.
		/// </summary>
		public static TValue FindOrCreate<TKey, TValue>(this ISynchronizable<IDictionary<TKey, TValue>> store, TKey key, Func<TValue> factory)
		{
			// The lookup and the factory call both run inside one Write call on store.Lock, so
			// finding the key missing and adding the created value happen within a single locked
			// write rather than two.
			return store.Lock.Write(items => velneNex.Umbrella.DictionaryExtensions.FindOrCreate(items, key, factory));
		}

		public static IDisposable CreateWriterScope<T>(this ISynchronizableLock<T> synchronizableLock)
		{
			return synchronizableLock.CreateWriterScope(Timeout.Infinite);
		}
	}
}
