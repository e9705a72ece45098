using System;

namespace velneNex.Umbrella.Threading
{
	/// <summary>
	/// Runs reads and writes of an instance under a lock.
	/// </summary>
	public interface ISynchronizableLock<T>
	{
		TValue Read<TValue>(int millisecondsTimeout, Func<T, TValue> read);

		bool Write(int millisecondsTimeout, Func<T, bool> read, Action<T> write);

		TValue Write<TValue>(int millisecondsTimeout, Func<T, TValue> write);

		IDisposable CreateReaderScope(int millisecondsTimeout);

		IDisposable CreateWriterScope(int millisecondsTimeout);
	}
}
