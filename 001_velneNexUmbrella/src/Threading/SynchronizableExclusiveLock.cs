/*
 * Implements ISynchronizableLock over a single monitor, so reads, writes and scopes all exclude
 * each other, and the same thread can enter again. Every millisecondsTimeout argument is ignored,
 * and calls block until the monitor is free.
 */
using System;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Threading;
using System.Threading;

namespace velneNex.Umbrella.Threading
{
	public class SynchronizableExclusiveLock<T> : ISynchronizableLock<T>
	{
		private readonly T instance;

		public SynchronizableExclusiveLock(T instance)
		{
			this.instance = instance;
		}

		private object _gate = new object();

		public virtual TValue Read<TValue>(int millisecondsTimeout, Func<T, TValue> read)
		{
			lock (_gate)
				return read(instance);
		}

		/// <summary>
		/// If read returns true, the method returns true without calling write; otherwise it runs
		/// write and returns false, all under one lock.
		/// </summary>
		public virtual bool Write(int millisecondsTimeout, Func<T, bool> read, Action<T> write)
		{
			lock (_gate)
			{
				if (read(instance))
					return true;

				if (read(instance))
					return true;

				write(instance);

				return false;
			}
		}

		public virtual TValue Write<TValue>(int millisecondsTimeout, Func<T, TValue> write)
		{
			lock (_gate)
				return write(instance);
		}

		public virtual IDisposable CreateReaderScope(int millisecondsTimeout)
		{
			// The monitor belongs to the thread that enters it, so the returned scope must be
			// disposed on that same thread, or Monitor.Exit throws.
			Monitor.Enter(_gate);

			return Actions.Create(() => Monitor.Exit(_gate))
				.ToDisposable();
		}

		public virtual IDisposable CreateWriterScope(int millisecondsTimeout)
		{
			Monitor.Enter(_gate);

			return Actions.Create(() => Monitor.Exit(_gate))
				.ToDisposable();
		}
	}
}
