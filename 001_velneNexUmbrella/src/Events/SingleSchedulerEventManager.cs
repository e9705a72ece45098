/*
 * Keeps a locked list of distinct handlers and raises them on one scheduler, with the owner as
 * sender. Raise snapshots the handlers under the lock, builds the arguments once and schedules one
 * work item that calls each handler through the raise-method selector. In serial mode each new
 * raise replaces the previously scheduled one. Otherwise each pending raise is tracked until it
 * runs, so that Dispose can cancel it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Events
{
	public class SingleSchedulerEventManager<THandler, TArgs> : IEventManager<THandler, TArgs>, IDisposable
	{
		private readonly List<THandler> _handlers = new List<THandler>();			

		private readonly object _owner;
		private readonly Func<THandler, Action<object, TArgs>> _raiseMethod;

		private readonly IScheduler _scheduler;
		private readonly CompositeDisposable _raiseSubscriptions = new CompositeDisposable();
		private readonly SerialDisposable _serialRaiseSubscriptions = new SerialDisposable();
		private readonly bool _serialRaise;
		private readonly bool _invokeImmediatlyIfSameSynchronizationContext;

		/// <summary>
		/// The thread on which the scheduler last ran a raise.
		/// </summary>
		private Thread _schedulerThread;

		private int _disposed;

		public SingleSchedulerEventManager(object owner, Func<THandler, Action<object, TArgs>> raiseMethod, IScheduler scheduler, bool serialRaise = false, bool invokeImmediatlyIfSameSynchronizationContext = false)
		{
			_invokeImmediatlyIfSameSynchronizationContext = invokeImmediatlyIfSameSynchronizationContext;
			_owner = owner;
			_raiseMethod = raiseMethod;
			_scheduler = scheduler;
			_serialRaise = serialRaise;
		}

		public void Add(THandler handler)
		{
			CheckDisposed();

			lock (_handlers)
			{
				_handlers.AddDistinct(handler);
			}
		}

		public void Remove(THandler handler)
		{
			// Removing after disposal is a silent no-op, whereas Add throws.
			if (_disposed == 1)
			{
				return;
			}

			lock (_handlers)
			{
				_handlers.Remove(handler);
			}
		}

		public void Raise(Func<TArgs> argsFactory)
		{
			// After disposal this only logs a warning. Dispose cleared the handlers, so the None
			// check below returns.
			CheckDisposed(false);

			THandler[] handlers;

			lock (_handlers)
			{
				handlers = _handlers.ToArray();
			}

			if (handlers.None())
			{
				return;
			}

			// The factory runs only when a handler exists, and only once per raise, so all
			// handlers share the same args.
			var args = argsFactory();

			// Already on the scheduler's thread: the handlers are called at once.
			if (_invokeImmediatlyIfSameSynchronizationContext && _schedulerThread == Thread.CurrentThread)
			{
				foreach (var handler in handlers)
				{
					_raiseMethod(handler)(_owner, args);
				}

				return;
			}

			if (_serialRaise)
			{
				// Assigning to the SerialDisposable disposes the previous scheduled raise, so a
				// raise that has not yet run is dropped.
				_serialRaiseSubscriptions.Disposable = _scheduler.Schedule(() =>
				{
					_schedulerThread = Thread.CurrentThread;

					foreach (var handler in handlers)
					{
						_raiseMethod(handler)(_owner, args);
					}
				});

				return;
			}

			var subscription = new SingleAssignmentDisposable().DisposeWith(_raiseSubscriptions);

			subscription.Disposable = _scheduler.Schedule(() =>
			{
				// A raise that runs removes itself, so the composite holds only pending work.
				_raiseSubscriptions.Remove(subscription);
				_schedulerThread = Thread.CurrentThread;

				foreach (var handler in handlers)
				{
					_raiseMethod(handler)(_owner, args);
				}
			});
		}

		/// <summary>
		/// Checks disposed status.
		/// </summary>
		/// <param name="shouldThrow">
		/// if set to <c>true</c> and object was disposed a <see cref="ObjectDisposedException"/> exception will be thrown.
		/// Otherwise, only a warning will be reported (and this method will return true).
		/// </param>
		/// <returns>True is the object is disposed, otherwise false.</returns>
		/// <exception cref="System.ObjectDisposedException">When shouldThrow is true and object was disposed.</exception>
		private bool CheckDisposed(bool shouldThrow = true)
		{
			if (_disposed == 1)
			{
				if (shouldThrow)
				{
					throw new ObjectDisposedException("EventManager");
				}
				else
				{
					this.Log().Warn("Object disposed: EventManager");
				}

				return true;
			}

			return false;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Exchange makes the teardown run once, even under concurrent calls.
			if (Interlocked.Exchange(ref _disposed, 1) == 0)
			{
				_raiseSubscriptions.Dispose();
				_serialRaiseSubscriptions.Dispose();
				lock (_handlers)
				{
					_handlers.Clear();
				}
			}
		}

		#endregion
	}
}
