/*
 * Groups the standard Rx schedulers and creates event loops that can be disposed.
 */
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// The schedulers of the application.
	/// </summary>
	public interface ISchedulers
	{
		IScheduler Dispatcher { get; }

		IScheduler ThreadPool { get; }

		IScheduler Immediate { get; }

		IScheduler NewThread { get; }

		IScheduler CurrentThread { get; }

		/// <summary>
		/// Each call makes a new event loop, and both arguments default to null.
		/// </summary>
		IDisposableScheduler CreateEventLoop(Action<Exception> onUnhandledException = null, string name = null);
	}
}
