/*
 * An ICommand that runs one asynchronous task per execution on an execution scheduler. It hands
 * the result to an optional subscriber and to every dependent command, and sends failures to an
 * error callback. Execute cancels the previous run's token, creates a new token source under a
 * lock and marks the command as executing. ExecuteInternal clears that flag only if its token
 * source is still the current one, so an older overlapped run cannot end a newer run's executing
 * state. CanExecute combines the predicate, the executing flag and every dependency's answer.
 * Signals from dependencies or from a supplied observable raise CanExecuteChanged.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using velneNex.Umbrella.Services;
using velneNex.Umbrella.Events;
using System.Diagnostics;

namespace velneNex.Umbrella.Client.Commands
{
	[DebuggerDisplay("IsExecuting={IsExecuting}, CanExecute={_lastCanExecute}, CommandParameter={_lastParameter.Target}", Name = "{_name,nq}")]
	[DebuggerTypeProxy(typeof(ReactiveCommandDebuggerProxy))]
	[DebuggerDisplay("ReactiveAsyncCommand-{_name}, executing={_isExecuting}, canex={_lastCanExecute} (for '{_lastParameter.Target})")]
	public class ReactiveAsyncCommand<TParam, TResult> : ICommand, IAsyncCommand2, System.ComponentModel.INotifyPropertyChanged, IAsyncCommand3, IDisposable
	{
		[SuppressMessage("SonarLint.CodeSmell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "Should be available only for debugging purpose")]
		private readonly string _name;
		private readonly IScheduler _scheduler;
		private readonly ICommand[] _dependencies;
		private readonly Func<TParam, CancellationToken, Task<TResult>> _sourceGetter;
		private readonly Action<TResult> _subscriber;
		private readonly Func<Exception, CancellationToken, Task> _onError;

		/// <summary>
		/// Guards _tokenSource and the IsExecuting transitions made by Execute, by the end of
		/// ExecuteInternal and by Dispose.
		/// </summary>
		private readonly object _gate = new object();
		private CancellationTokenSource _tokenSource;
		/// <summary>
		/// The last exception and parameter are held weakly, so recording them for inspection does
		/// not keep them alive.
		/// </summary>
		private readonly WeakReference _lastException = new WeakReference(null);
		private readonly WeakReference _lastParameter = new WeakReference(null);

		/// <summary>
		/// Not readonly: a failing can-execute source replaces it with an always-false predicate,
		/// and the observable-bool constructor replaces it with one returning the latest value.
		/// </summary>
		private Func<TParam, bool> _canExecute;

		private readonly IDisposable _subscription;

		private readonly Subject<bool> _isExecutingSubject = new Subject<bool>();
		private bool _isExecuting;
		private bool? _lastCanExecute;

		public event EventHandler CanExecuteChanged
		{
			add => _canExecuteChangedHandler.Add(value);
			remove => _canExecuteChangedHandler.Remove(value);
		} private readonly IEventManager<EventHandler, EventArgs> _canExecuteChangedHandler;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add => _propertyChangedHandler.Add(value);
			remove => _propertyChangedHandler.Remove(value);
		} private readonly IEventManager<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs> _propertyChangedHandler;


		public ReactiveAsyncCommand([CanBeNull]string name, IScheduler executionScheduler, IScheduler dispatcherScheduler, Func<TParam, bool> canExecute, Func<TParam, CancellationToken, Task<TResult>> sourceGetter, Action<TResult> subscriber, Func<Exception, CancellationToken, Task> onError, params ICommand[] dependencies)
		{
			_name = name;

			if (canExecute == null) { throw new ArgumentNullException(nameof(canExecute)); }
			if (sourceGetter == null) { throw new ArgumentNullException(nameof(sourceGetter)); }
			if (onError == null) { throw new ArgumentNullException(nameof(onError)); }

			_canExecute = canExecute;
			_sourceGetter = sourceGetter;
			_dependencies = dependencies;
			_subscriber = subscriber;
			_onError = onError;
			_scheduler = executionScheduler.Validation().NotNull(nameof(executionScheduler));

			// With the flag set, both managers are given dispatcherScheduler; otherwise they are
			// built without a scheduler.
			if (CommandProvider2.DisableEventThreadCapture)
			{
				_canExecuteChangedHandler = new SingleSchedulerEventManager<EventHandler, EventArgs>(this, h => h.Invoke, dispatcherScheduler, invokeImmediatlyIfSameSynchronizationContext: true);
				_propertyChangedHandler = new SingleSchedulerEventManager<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(this, h => h.Invoke, dispatcherScheduler);
			}
			else
			{
				_canExecuteChangedHandler = new EventManager<EventHandler, EventArgs>(this, h => h.Invoke, invokeImmediatlyIfSameSynchronizationContext: true);
				_propertyChangedHandler = new EventManager<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(this, h => h.Invoke);
			}

			// CanExecute also asks each dependency, so any can-execute signal from a dependency
			// re-raises this command's CanExecuteChanged. If that stream errors, the command is
			// disabled for good.
			if (dependencies.Any())
			{
				_subscription = dependencies
					.Select(command => command.ObserveCanExecute())
					.Merge()
					.Subscribe(
						_ => RaiseCanExecuteChanged(),
						ex =>
						{
							_canExecute = param => false;
							RaiseCanExecuteChanged();

							Log.Error("Can execute subscription failed (async - dependencies).", ex);
						}
					);
			}
		}

		public ReactiveAsyncCommand([CanBeNull]string name, IScheduler executionScheduler, IScheduler dispatcherScheduler, IObservable<Unit> raiseCanExecute, Func<TParam, bool> canExecute, Func<TParam, CancellationToken, Task<TResult>> sourceGetter, Action<TResult> subscriber, Func<Exception, CancellationToken, Task> onError, params ICommand[] dependencies)
			: this(name, executionScheduler, dispatcherScheduler, canExecute, sourceGetter, subscriber, onError, dependencies)
		{
			_subscription = raiseCanExecute.Subscribe(
				_ => RaiseCanExecuteChanged(),
				ex =>
				{
					_canExecute = param => false;
					RaiseCanExecuteChanged();

					Log.Error("Can execute subscription failed (async - unit).", ex);
				}
			);
		}

		public ReactiveAsyncCommand([CanBeNull]string name, IScheduler executionScheduler, IScheduler dispatcherScheduler, IObservable<bool> canExecute, Func<TParam, CancellationToken, Task<TResult>> sourceGetter, Action<TResult> subscriber, Func<Exception, CancellationToken, Task> onError, params ICommand[] dependencies)
			: this(name, executionScheduler, dispatcherScheduler, _ => true, sourceGetter, subscriber, onError, dependencies)
		{
			// DistinctUntilChanged drops repeats, so the sequence true, true, false raises the
			// event twice. Do stores the value before the event is raised, so handlers that call
			// CanExecute already see it.
			_subscription = canExecute
				.DistinctUntilChanged()
				.Do(value => _canExecute = value2 => value)
				.Subscribe(
					_ => RaiseCanExecuteChanged(),
					ex =>
					{
						_canExecute = param => false;
						RaiseCanExecuteChanged();

						Log.Error("Can execute subscription failed (async - bool).", ex);
					}
				);
		}

		/// <summary>
		/// The setter only acts on a real change. It pushes to the subject, then raises
		/// PropertyChanged and CanExecuteChanged, because CanExecute returns false while executing.
		/// </summary>
		public bool IsExecuting
		{
			get { return _isExecuting; }
			private set
			{
				if (_isExecuting != value)
				{
					_isExecuting = value;
					_isExecutingSubject.OnNext(value);
					RaiseIsExecutingChanged();
				}
			}
		}

		private void RaiseCanExecuteChanged()
			=> _canExecuteChangedHandler.Raise(() => new EventArgs());

		private void RaiseIsExecutingChanged()
		{
			_propertyChangedHandler.Raise(() => new System.ComponentModel.PropertyChangedEventArgs(nameof(IsExecuting)));

			RaiseCanExecuteChanged();
		}

		/// <summary>
		/// A null parameter is evaluated as default(TParam). A parameter of another type logs a
		/// warning and yields false. Any exception from the predicate or a dependency is logged and
		/// also yields false.
		/// </summary>
		public bool CanExecute(object parameter)
		{
			try
			{
				var canExecute = false;
				if (parameter == null || parameter is TParam)
				{
					canExecute = _canExecute(parameter == null ? default(TParam) : (TParam)parameter) && !IsExecuting && _dependencies.All(command => command.CanExecute(parameter));
				}
				else
				{
					Log.WarnFormat("Try to evaluate can execute with an invalid type parameter (Expevcted: {0}, Actual: {1})", typeof(TParam), parameter.GetType());
				}

				_lastCanExecute = canExecute;
				_lastParameter.Target = parameter;

				return canExecute;
			}
			catch (Exception e)
			{
				Log.Error("Fail to evaluate can execute", e);
				return false;
			}
		}

		public void Execute(object parameter)
		{
			lock (_gate)
			{
				_lastException.Target = null;
				_lastParameter.Target = parameter;

				// A failure while cancelling the previous run is logged and does not stop the new
				// run from starting.
				if (_tokenSource != null && !_tokenSource.IsCancellationRequested)
				{
					try
					{
						_tokenSource.Cancel();
					}
					catch (Exception e)
					{
						this.Log().Error("Failed to abort previous execution", e);
					}
				}

				// The local copy is captured by the scheduled work, so it keeps this run's source
				// even after a later Execute replaces the field.
				var tokenSource = _tokenSource = new CancellationTokenSource();

				IsExecuting = true;

				// Execute only queues the work and returns without waiting for it.
				_scheduler.ScheduleTask((_, __) => ExecuteInternal(parameter, tokenSource.Token, tokenSource));
			}
		}

		private async Task<Unit> ExecuteInternal(object parameter, CancellationToken ct, CancellationTokenSource currentExecutingTokenSource)
		{
			Exception exception = null;
			try
			{
				// A wrong parameter type and a throwing source both end up in exception, so they
				// are reported along one path.
				if (parameter == null || parameter is TParam)
				{
					try
					{
						var result = await _sourceGetter(parameter == null ? default(TParam) : (TParam)parameter, ct);

						OnNext(result);
					}
					catch (Exception e)
					{
						exception = e;
					}
				}
				else
				{
					exception = new InvalidCastException("Cannot cast command parameter from {1} to {0}".InvariantCultureFormat(typeof(TParam), parameter.GetType()));
				}

				// Errors from a cancelled run are dropped. For example, if a newer Execute
				// cancelled this token, the failure never reaches _onError.
				if (!ct.IsCancellationRequested && exception != null)
				{
					_lastException.Target = exception;

					await _onError(exception, ct);
				}
			}
			catch (Exception e)
			{
				// Catches exceptions thrown by _onError itself, so the finally block still runs.
				this.Log().Error("Last chance of error catching when executing command.", e);
			}
			finally
			{
				// Example: run A owns T1, then Execute starts run B with T2. When A finishes, T1
				// != T2, so IsExecuting stays true until B finishes.
				lock (_gate)
				{
					if (currentExecutingTokenSource == _tokenSource)
					{
						IsExecuting = false;
					}
				}
			}

			return Unit.Default;
		}

		/// <summary>
		/// The result is also passed as the parameter to each dependency's Execute.
		/// </summary>
		private void OnNext(TResult value)
		{
			_subscriber?.Invoke(value);

			_dependencies.ForEach(d => d.Execute(value));
		}

		/// <summary>
		/// The flag is cleared while the event managers are still alive, so the final IsExecuting
		/// and CanExecuteChanged notifications are still raised.
		/// </summary>
		public void Dispose()
		{
			lock (_gate)
			{
				if (_tokenSource != null)
				{
					_tokenSource.Cancel();
					_tokenSource.Dispose();
				}
				IsExecuting = false;
			}

			_subscription.SafeDispose();

			((IDisposable)_canExecuteChangedHandler).Dispose();
			((IDisposable)_propertyChangedHandler).Dispose();

			_isExecutingSubject.Dispose();
		}

		public override string ToString() => $"ReactiveAsyncCmd({_name})";

		private static readonly ILog Log = LogManager.GetLogger(typeof(ReactiveAsyncCommand<TParam, TResult>));
	}
}
