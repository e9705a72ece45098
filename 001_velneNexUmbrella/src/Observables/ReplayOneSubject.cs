/*
 * A subject that keeps its last value (or the initial one it was given) and replays it to each new
 * subscriber before the live notifications. Observers are called through the scheduler, in order.
 * The mode says whether the kept value is dropped when the subject ends.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Observables
{
	public class ReplayOneSubject<T> : ISubject<T>, IDisposable
	{
		private readonly object _gate = new object();
		private readonly IScheduler _scheduler;
		private readonly ReplayOneSubjectMode _mode;
		private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

		private bool _hasValue;
		private T _value;
		private bool _isStopped;
		private Exception _error;
		private bool _isDisposed;

		public ReplayOneSubject(IScheduler scheduler)
			: this(scheduler, ReplayOneSubjectMode.Default)
		{
		}

		public ReplayOneSubject(IScheduler scheduler, ReplayOneSubjectMode mode)
		{
			_scheduler = scheduler;
			_mode = mode;
		}

		public ReplayOneSubject(IScheduler scheduler, T initialValue)
			: this(scheduler)
		{
			_hasValue = true;
			_value = initialValue;
		}

		public virtual IDisposable Subscribe(IObserver<T> observer)
		{
			// The scheduled observer queues each call, so the replayed value always comes before the
			// live ones that follow it.
			var scheduled = observer.NotifyOn(_scheduler);

			lock (_gate)
			{
				if (_isDisposed)
				{
					return Disposable.Empty;
				}

				if (_hasValue)
				{
					scheduled.OnNext(_value);
				}

				if (_isStopped)
				{
					if (_error != null)
					{
						scheduled.OnError(_error);
					}
					else
					{
						scheduled.OnCompleted();
					}

					return Disposable.Empty;
				}

				_observers.Add(scheduled);
			}

			return new DisposableAction(() =>
			{
				lock (_gate)
				{
					_observers.Remove(scheduled);
				}
			});
		}

		public void OnNext(T value)
		{
			lock (_gate)
			{
				if (_isStopped || _isDisposed)
				{
					return;
				}

				_hasValue = true;
				_value = value;

				foreach (var observer in _observers.ToArray())
				{
					observer.OnNext(value);
				}
			}
		}

		public void OnError(Exception error)
		{
			Stop(error, ReplayOneSubjectMode.FlushValueOnError);
		}

		public void OnCompleted()
		{
			Stop(null, ReplayOneSubjectMode.FlushValueOnCompleted);
		}

		private void Stop(Exception error, ReplayOneSubjectMode flushMode)
		{
			lock (_gate)
			{
				if (_isStopped || _isDisposed)
				{
					return;
				}

				_isStopped = true;
				_error = error;

				if (_mode.HasFlag(flushMode))
				{
					_hasValue = false;
					_value = default(T);
				}

				var observers = _observers.ToArray();
				_observers.Clear();

				foreach (var observer in observers)
				{
					if (error != null)
					{
						observer.OnError(error);
					}
					else
					{
						observer.OnCompleted();
					}
				}
			}
		}

		public void Dispose()
		{
			lock (_gate)
			{
				_isDisposed = true;
				_hasValue = false;
				_value = default(T);
				_observers.Clear();
			}
		}
	}
}
