namespace velneNex.Umbrella.Async
{
	using System;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Reactive.Threading.Tasks;
	using System.Threading;
	using System.Threading.Tasks;

	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Observables;
	using velneNex.Umbrella.Presentation;
	using velneNex.Umbrella.Threading;

	/// <summary>
	/// A time dependant value.
	/// </summary>
	/// <typeparam name="T">The type of the value.</typeparam>
	public class AsyncReference<T> : IDisposable
	{
		#region Fields

		/// <summary>
		/// A mutual exclusion instance used to ensure current value always match with the current state.
		/// </summary>
		private readonly Threading.AsyncLock _gate = new Threading.AsyncLock();

		private bool _hasValue;
		private readonly CompositeDisposable _asynchronousOperations = new CompositeDisposable();
		private readonly IScheduler _scheduler;
		private readonly ReplayOneSubject<T> _valueObservable;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncReference{T}"/> class.
		/// </summary>
		/// <param name="initialValue">The initial value.</param>
		/// <param name="scheduler">The scheduler used to consume values.</param>
		public AsyncReference(T initialValue, IScheduler scheduler)
		{
			Value = initialValue;
			_scheduler = scheduler;
			_valueObservable = new ReplayOneSubject<T>(scheduler, initialValue);
		}

		/// <summary>
		/// Observes the values produced by this instance, starting with the current value.
		/// </summary>
		public IObservable<T> GetAndObserve()
			=> _valueObservable;

		/// <summary>
		/// Sets a value indicating whether the value contained in this instance is initialized.
		/// </summary>
		private bool HasValue
		{
			set { _hasValue = value; }
		}

		public T Value { get; private set; }

		private void SetValue(T value)
		{
			HasValue = true;
			Value = value;
			_valueObservable.OnNext(value);
		}

		private void ClearValue()
		{
			HasValue = false;
			Value = default(T);
			_valueObservable.OnNext(Value);
		}

		/// <summary>
		/// Compares the value with the current one, if they are the same, the current value is cleared.
		/// </summary>
		/// <param name="ct">A cancellation token that if requested will abort the compare/clear operation.</param>
		/// <param name="comparand">The object to compare with the value.</param>
		/// <returns>
		///   <c>true</c> if the value have been cleared (previous value was equal to <paramref name="comparand"/>), otherwise <c>false</c>.
		/// </returns>
		public async Task<bool> CompareClear(CancellationToken ct, T comparand)
		{
			using (await _gate.LockAsync(ct))
			{
				if (Equals(Value, comparand))
				{
					ClearValue();
					return true;
				}
				return false;
			}
		}

		public async Task<T> Update(CancellationToken ct, FuncAsync<T, T> updater)
		{
			using (await _gate.LockAsync(ct))
			{
				var newValue = await updater.Invoke(ct, Value);
				SetValue(newValue);

				return Value;
			}
		}

		public void RunAsync(ActionAsync<AsyncReference<T>> operation)
		{
			var subscription = new SingleAssignmentDisposable()
				.DisposeWith(_asynchronousOperations);
			subscription.Disposable = _scheduler.ScheduleTask(
				async (ct, _) =>
				{
					try
					{
						await operation(ct, this);
					}
					finally
					{
						_asynchronousOperations.Remove(subscription);
					}
				});
		}

		public void Dispose()
		{
			_asynchronousOperations.Dispose();
			_valueObservable.Dispose();
		}
	}
}
