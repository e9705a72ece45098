/*
 * Async mutual exclusion backed by a one-slot semaphore. LockAsync waits for the slot and returns
 * a disposable that releases it once when disposed. Cancellation throws before the lock is
 * acquired.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Threading
{
	public sealed class AsyncLock
	{
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

		public async Task<IDisposable> LockAsync(CancellationToken ct)
		{
			await _semaphore.WaitAsync(ct);

			return Disposable.Create(() => _semaphore.Release());
		}
	}
}
