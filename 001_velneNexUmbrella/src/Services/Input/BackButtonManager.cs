/*
 * Routes back presses to registered handlers. Every registration lands in one WindowHandler stored
 * under id 0, which keeps its handlers sorted by priority, combines their live can-handle streams
 * to pick the first one able to handle, and stores that one as the current handler. One
 * subscription to the back-press stream exists while any handler is registered; each press cancels
 * the platform event only when a current handler exists and then runs that handler's asynchronous
 * action. Disposing the token from RegisterHandler removes the handler and recomputes the current
 * one.
 */
namespace velneNex.Umbrella.Services.Input
{
	using Comparison;
	using Extensions;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Threading.Tasks;
	using Reactive = System.Reactive.Linq.Observable;

	public class BackButtonManager : IBackButtonManager
	{
		private readonly IObservable<Cancellable> _backPressedObservable;
		private readonly ConcurrentDictionary<int, WindowHandler> _handlers = new ConcurrentDictionary<int, WindowHandler>();

		public BackButtonManager(IObservable<Cancellable> backPressedObservable)
		{
			_backPressedObservable = backPressedObservable;
		}

		WindowHandler GetWindowHandler(int windowId, IScheduler dispatcher)
		{
			return new WindowHandler(
				_backPressedObservable, dispatcher
			);
		}

		public IDisposable RegisterHandler(BackButtonHandlerPriority priority, IObservable<bool> getAndObserveCanHandle, ActionAsync handle, IScheduler dispatcher)
		{
			var handler = new Handler(priority, getAndObserveCanHandle, handle);
			// Registration runs on the given dispatcher; the disposable that removes the handler
			// is the one RegisterCore returns.
			return dispatcher.Schedule(handler, (scheduler, h) => RegisterCore(h, scheduler));
		}

		IDisposable RegisterCore(Handler handler, IScheduler dispatcher)
		{
			// Always 0, so every handler shares one WindowHandler, built with the dispatcher of
			// the first registration.
			int windowId = 0;
			return
				_handlers
					.GetOrAdd(windowId, id => GetWindowHandler(id, dispatcher))
					.Add(handler);
		}

		public void Dispose()
		{
			// Ends the back and state subscriptions of each window handler.
			_handlers.Values.ForEach(handler => handler.Dispose());
		}

		class WindowHandler : IDisposable
		{
			readonly IObservable<Cancellable> _backPressedObservable;
			private IScheduler _dispatcher;
			Handler _currentHandler;

			public WindowHandler(IObservable<Cancellable> backPressedObservable, IScheduler dispatcher)
				: this(dispatcher)
			{
				_backPressedObservable = backPressedObservable;
			}

			private IEnumerable<IObservable<Action>> GetBackTriggers()
			{
				// Each press is turned into an action that calls Cancel on it, run later only if a
				// handler is current.
				yield return Reactive.Defer(() => _backPressedObservable.Select(c => Actions.Create(c.Cancel)));
			}

			readonly object _gate = new object();
			readonly List<Handler> _handlers = new List<Handler>();
			readonly SerialDisposable _handlersSubscription = new SerialDisposable();
			readonly SerialDisposable _backSubscription = new SerialDisposable();

			public WindowHandler(IScheduler dispatcher)
			{
				_dispatcher = dispatcher;
			}

			public IDisposable Add(Handler handler)
			{
				Handler[] handlers;
				lock (_gate)
				{
					// The back-press subscription starts lazily with the first handler and is
					// dropped once the list is empty.
					if (_backSubscription.Disposable == null)
					{
						_backSubscription.Disposable = HandleBacks();
					}

					_handlers.Add(handler);
					// The list is sorted on every add, so handlers stay ordered by Priority and
					// the first able one wins.
					_handlers.Sort(FuncComparer<Handler>.Create(h => h.Priority));

					// A snapshot is taken under the lock so UpdateManagers can subscribe outside
					// it.
					handlers = _handlers.ToArray();
				}

				UpdateManagers(handlers);

				return Disposable.Create(() => Remove(handler));
			}

			void Remove(Handler handler)
			{
				bool removed;
				Handler[] remainingHandlers = null;

				lock (_gate)
				{
					if (removed = this._handlers.Remove(handler))
					{
						remainingHandlers = this._handlers.ToArray();
					}

					if (remainingHandlers.None())
					{
						_backSubscription.Disposable = null;
					}
				}

				if (removed)
				{
					UpdateManagers(remainingHandlers);
				}
			}

			IDisposable HandleBacks()
			{
				return
					GetBackTriggers()
						.Merge()
						.Select(handleEventArgs => //: Extract current handler and invoke the trigger
						{
							lock (_gate)
							{
								// Reads the handler chosen by UpdateManagers under the same lock,
								// so a press sees a consistent choice.
								var handler = _currentHandler;
								if (handler != null)
								{
									handleEventArgs();
								}

								return handler;
							}
						})
						.Trim()
						.SkipWhileSelectMany(
							handler => Reactive.FromAsync(handler.Handle),
							skipSubsequent: true
						)
						.Subscribe(
							_ => { },
							e => this.Log().Error("Title bar back button handling subscription failed", e)
						);
			}

			void UpdateManagers(Handler[] handlers)
			{
				if (handlers.None())
				{
					_handlersSubscription.Disposable = _dispatcher.Schedule(() => SetCanHandleBack(false));
				}
				else
				{
					// Assigning to a SerialDisposable disposes the previous combined subscription,
					// so old handler sets stop updating.
					_handlersSubscription.Disposable =
						// Build observable status of all handlers state.
						Reactive.CombineLatest(
							from handler in handlers
							select handler.GetAndObserveState()
						)
						.Select(states =>
							{
								// Example: sorted priorities 500 then 1000 with states false and
								// true pick the 1000 handler and return true.
								var activeHandler = states.FirstOrDefault(s => s.CanHandle);
								lock (_gate)
								{
									_currentHandler = activeHandler?.Handler;
								}
								return activeHandler?.CanHandle ?? false;
							}
						)
						.DistinctUntilChanged()
						.ObserveOn(_dispatcher)
						.Subscribe(
							SetCanHandleBack,
							e => this.Log().Error("Title bar back button visibility subscriptiuon failed", e)
						);
				}
			}

			void SetCanHandleBack(bool canHandle)
			{
				
			}


			public void Dispose()
			{
				_backSubscription.Dispose();
				_handlersSubscription.Dispose();
			}
		}

		class Handler
		{
			readonly ActionAsync _handle;
			private readonly IObservable<HandlerState> _getAndObserveCanHandle;

			public Handler(int priority, IObservable<bool> getAndObserveCanHandle, ActionAsync handle)
			{
				_handle = handle;
				Priority = priority;

				// Each bool is tagged with this handler so the combined states show which one can
				// handle.
				_getAndObserveCanHandle = getAndObserveCanHandle
					.Select(
						canHandle => new HandlerState
						{
							Handler = this,
							CanHandle = canHandle
						}
					);
			}

			public int Priority { get; }

			public IObservable<HandlerState> GetAndObserveState()
			{
				return _getAndObserveCanHandle;
			}

			public async Task Handle(CancellationToken ct)
			{
				// Errors are logged here rather than thrown, so a failing handler does not end the
				// back-press subscription.
				try
				{
					await _handle(ct);
				}
				catch (Exception e)
				{
					this.Log().Error("Failed to handle back button", e);
				}
			}
		}

		class HandlerState
		{
			public bool CanHandle { get; set; }
			public Handler Handler { get; set; }
		}
	}

	/// <summary>
	/// Implicit conversions both ways let plain ints and the named priorities be used
	/// interchangeably, such as passing one to Handler's int parameter.
	/// </summary>
	public class BackButtonHandlerPriority
	{
		readonly int _value;

		public static implicit operator int(BackButtonHandlerPriority priority)
		{
			return priority._value;
		}

		public static implicit operator BackButtonHandlerPriority(int priority)
		{
			return new BackButtonHandlerPriority(priority);
		}

		private BackButtonHandlerPriority(int value)
		{
			_value = value;
		}

		public static BackButtonHandlerPriority ViewActivitiesController { get; } = new BackButtonHandlerPriority(1000);
		public static BackButtonHandlerPriority AsyncMessaging { get; } = new BackButtonHandlerPriority(500);
	}
}
