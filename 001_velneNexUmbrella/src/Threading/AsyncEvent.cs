/*
 * A counting async signal: Wait takes one unit right away if the count is positive, otherwise it
 * queues a completion source. Release completes up to its count of queued waiters with true, each
 * taking one unit, and adds what is left to the count. The count is updated with lock-free compare-exchange loops, and the queue is guarded
 * by locking on itself.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella;

namespace velneNex.Umbrella.Threading
{
	[System.Diagnostics.DebuggerDisplay("Current Count = {_currentCount}")]
	public class AsyncEvent
	{
		private int _currentCount;
		private Queue<TaskCompletionSource<bool>> _queue = new Queue<TaskCompletionSource<bool>>();
		
		public AsyncEvent(int initialCount)
		{
			_currentCount = initialCount;
		}
		
		public Task<bool> Wait (CancellationToken cancellationToken)
		{
			var result = new TaskCompletionSource<bool>();
			bool shouldWait;
			while (true)
			{
				// Cancellation is checked only here, at call time; a cancelled call completes with
				// false rather than as cancelled, and a waiter already queued is never removed.
				if (cancellationToken.IsCancellationRequested)
				{
					result.TrySetResult(false);
					return result.Task;
				}

				shouldWait = true;
				int currentCount = _currentCount;
				if (currentCount <= 0)
					break;

				shouldWait = false;

				// Retries if another thread changed the count after it was read; e.g. two callers
				// both read 2, one writes 1, and the other's exchange fails, so it rereads 1 and
				// writes 0.
				if (Interlocked.CompareExchange(ref _currentCount, currentCount - 1, currentCount) == currentCount)
					break;
			}

			if (!shouldWait)
			{
				result.TrySetResult(true);
			}
			else
			{
				lock (_queue)
					_queue.Enqueue(result);
			}

			return result.Task;
		}

		public void Release()
		{
			this.Release(1);
		}

		/// <summary>
		/// Completes up to releaseCount queued waiters, e.g. 3 with two queued completes both, and
		/// raises the count by what is left (here 1).
		/// </summary>
		public void Release(int releaseCount)
		{
			TaskCompletionSource<bool> waitingTask;
			while (releaseCount > 0 && this.DequeueWaiter(out waitingTask))
			{
				waitingTask.TrySetResult(true);
				releaseCount--;
			}

			while (true)
			{
				int currentCount = _currentCount;
				var newCount = _currentCount + releaseCount;
				if (Interlocked.CompareExchange(ref _currentCount, newCount, currentCount) == currentCount)
				{
					return;
				}
			}
		}

		private bool DequeueWaiter(out TaskCompletionSource<bool> result)
		{
			lock (_queue)
			{
				if (_queue.Count == 0)
				{
					result = null;
					return false;
				}

				result = _queue.Dequeue();
				return true;
			}
		}
	}
}
