using velneNex.Umbrella.Extensions;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Windows.UI.Core;

namespace velneNex.Umbrella.Concurrency
{
	public class IdleCoreDispatcherScheduler : IScheduler
	{
		private readonly CoreDispatcher _dispatcher;

		public IdleCoreDispatcherScheduler(CoreDispatcher dispatcher)
		{
			_dispatcher = dispatcher;
		}

		public DateTimeOffset Now
		{
			get { return DateTimeOffset.Now; }
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			// Let's wait delay
			return Scheduler.Schedule(TaskPoolScheduler.Default, dueTime, () =>
			{
				// Then schedule the execution to the core dispatcher
				Schedule(state, action);
			});
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			// Let's wait delay
			return Scheduler.Schedule(TaskPoolScheduler.Default, dueTime, () =>
			{
				// Then schedule the execution to the core dispatcher
				Schedule(state, action);
			});
		}

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			var cancellationDisposable = new CancellationDisposable();

			// This IsIdle callback is *not* cancellable
			var idleOperation = _dispatcher.RunIdleAsync(h =>
			{
				// Use dispatcher only during an idle frame
				action(this, state);
			});

			idleOperation.AsTask(cancellationDisposable.Token); // Observe errors, and support cancellation

			return cancellationDisposable;
		}
	}
}
