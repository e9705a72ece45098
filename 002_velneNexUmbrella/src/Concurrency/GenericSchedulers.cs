/*
 * Builds a fixed set of schedulers for WinRT. Thread-pool and dispatcher schedulers are made safe
 * with the unhandled-exception callback and then optionally decorated. Current-thread and
 * immediate schedulers are made safe without a callback. Requests for a new thread or an event
 * loop throw NotSupportedException. The constructor also requires Schedulers.Provider to be set
 * already.
 */
using System;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Concurrency
{
	[Obsolete("Prefer the use of Schedulers.Default")]
	public class GenericSchedulers : ISchedulers
	{
		private Action<Exception> _onUnhandledException;

		public GenericSchedulers(Action<Exception> onUnhandledException, Func<IScheduler, IScheduler> threadPoolDecorator = null, Func<IScheduler, IScheduler> dispatcherDecorator = null, bool requireDispatcher = false)
		{
			_onUnhandledException = onUnhandledException;

			// AsSafe is applied before the decorators, so each decorator receives the already-safe
			// scheduler.
			ThreadPool = Scheduler.Default.AsSafe(_onUnhandledException);
			Dispatcher = DispatcherScheduler.Instance.AsSafe(_onUnhandledException);

			// With no decorator the safe scheduler stays as it is; otherwise the decorator's
			// result replaces it.
			ThreadPool = threadPoolDecorator.SelectOrDefault(c => c(ThreadPool), ThreadPool);
			Dispatcher = dispatcherDecorator.SelectOrDefault(c => c(Dispatcher), Dispatcher);

			CurrentThread = Scheduler.CurrentThread.AsSafe();
			Immediate = Scheduler.Immediate.AsSafe();

			// This check runs after every property has been assigned; if no provider is set, the
			// constructor throws and the instance is never returned.
			if (Schedulers.Provider == null)
			{
				throw new InvalidOperationException("Schedulers.Default has not been initialized. It should be initialized using a madian (default) priority scheduler.");
			}
		}

		public IScheduler Dispatcher { get; private set; }
		public IScheduler ThreadPool { get; private set; }

		public IScheduler NewThread
		{
			get
			{
				throw new NotSupportedException("New Thread is not supported on WinRT");
			}
		}

		/// <summary>
		/// Virtual, so a subclass can supply its own event loop in place of this exception.
		/// </summary>
		public virtual IDisposableScheduler CreateEventLoop(Action<Exception> onUnhandledException = null, string name = null)
		{
			throw new NotSupportedException("Event loop schedule is not supported on WinRT");
		}

		public IScheduler CurrentThread { get; private set; }
		public IScheduler Immediate { get; private set; }
	}
}
