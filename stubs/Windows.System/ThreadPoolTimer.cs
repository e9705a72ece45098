/*
 * Stand-in for Windows.System.Threading.ThreadPoolTimer, not the platform: a one-shot timer on the
 * .NET thread pool.
 */
using global::System;
using global::System.Threading;

namespace Windows.System.Threading
{
	/// <summary>
	/// Runs the handler once on the thread pool after the delay; Cancel disposes the timer.
	/// </summary>
	public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

	public sealed class ThreadPoolTimer
	{
		private readonly Timer _timer;

		private ThreadPoolTimer(TimerElapsedHandler handler, TimeSpan delay)
		{
			_timer = new Timer(_ => handler(this), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			_timer.Change(delay, Timeout.InfiniteTimeSpan);
		}

		public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
		{
			return new ThreadPoolTimer(handler, delay);
		}

		public void Cancel()
		{
			_timer.Dispose();
		}
	}
}
