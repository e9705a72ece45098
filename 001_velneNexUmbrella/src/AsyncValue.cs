/*
 * Builds single-result asynchronous values from constants, from nothing, from delegates, from
 * tasks and from repeated async steps. Nothing runs until a subscriber arrives. Public factory
 * methods validate their arguments and hand off either to the private IAsyncValue implementations
 * nested below or to Rx operators ended by AsAsyncValue, which cuts the stream after its first
 * item. The schedulers passed in decide where work starts and where observers are called, and the
 * obsolete overloads only fill in a default scheduler. Task-based values are cold: the task
 * provider runs again for every subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Observables;

namespace velneNex.Umbrella
{
	/// <summary>
	/// Declares a set of extensions allowing creation and manipulation of IAsyncValue.
	/// </summary>
	public static class AsyncValue
	{
		#region Constructors
		[Obsolete("Use the Return with an IScheduler instance")]
		public static IAsyncValue<T> Return<T>(T value)
		{
			// Current-thread scheduling runs the emission on the subscribing thread, queued behind
			// any work already running there.
			return Return<T>(value, Scheduler.CurrentThread);
		}

		public static IAsyncValue<T> Return<T>(T value, IScheduler scheduler)
		{
			return new ValueAsyncValue<T>(value, scheduler);
		}

		[Obsolete("Use the Empty with an IScheduler instance")]
		public static IAsyncValue<T> Empty<T>()
		{
			return Empty<T>(Scheduler.CurrentThread);
		}

		public static IAsyncValue<T> Empty<T>(IScheduler scheduler)
		{
			return new EmptyAsyncValue<T>(scheduler);
		}

		public static IAsyncValue<T> DeferredStart<T>(Func<T> selector, IScheduler scheduler)
		{
			// Defer holds Observable.Start back until subscription, so the selector runs once per
			// subscriber rather than once at creation, and an exception it throws becomes OnError.
			return Observable
				.Defer(() => Observable.Start(selector, scheduler))
				.AsAsyncValue();
		}

		public static IAsyncValue<T> DeferredStart<T>(Func<Notification<T>> selector, IScheduler scheduler)
		{
			// Each subscription schedules one call of the selector, and disposing the returned
			// handle before the scheduler runs it cancels that call.
			return Observable.Create<T>(o =>

				scheduler.Schedule(() =>
				{
					try
					{
						var result = selector.Invoke();

						// A value notification is followed by completion, so the stream never
						// carries more than one item; a selector returning a value notification
						// for 7 gives OnNext(7) then OnCompleted, and an error notification
						// forwards its stored exception.
						switch (result.Kind)
						{
							case NotificationKind.OnCompleted:
								o.OnCompleted();
								break;
							case NotificationKind.OnError:
								o.OnError(result.Exception);
								break;
							case NotificationKind.OnNext:
								o.OnNext(result.Value);
								o.OnCompleted();
								break;
						}
					}
					catch (Exception t)
					{
						// Exceptions thrown by the selector itself reach the observer as OnError
						// instead of escaping onto the scheduler.
						o.OnError(t);
					}
				}))
			.AsAsyncValue();
		}

		public static IAsyncValue<Unit> DeferredStart(Action selector, IScheduler scheduler)
		{

			// Same as the Func overload, except that the stream yields Unit once the action has
			// finished.
			return Observable
				.Defer(() => Observable.Start(() => selector(), scheduler))
				.AsAsyncValue();
		}

		public static IAsyncValue<TAccumulator> AsyncAggregate<TAccumulator, TSource>(TAccumulator originSource, Func<TAccumulator, IAsyncValue<TSource>> source, Func<TAccumulator, TSource, TAccumulator> accumulatorComposer)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (accumulatorComposer == null) throw new ArgumentNullException("accumulatorComposer");
			return new AsyncAggregator<TAccumulator, TSource>(originSource, source, accumulatorComposer);
		}

		public static IAsyncValue<T> Defer<T>(Func<IAsyncValue<T>> sourceFactory)
		{
			if (sourceFactory == null) throw new ArgumentNullException("sourceFactory");
			return new DeferAsyncValue<T>(sourceFactory);
		}

		[Obsolete("Use the overload with a scheduler")]
		public static IAsyncValue<T> FromTask<T>(Func<Task<T>> taskProvider)
		{
			return FromTask(taskProvider, Umbrella.Concurrency.Schedulers.Default);
		}

		public static IAsyncValue<T> FromTask<T>(Func<Task<T>> taskProvider, IScheduler observerScheduler)
		{
			return FromTask(taskProvider, observerScheduler, null);
		}

		public static IAsyncValue<T> FromTask<T>(Func<Task<T>> taskProvider, IScheduler observerScheduler, IScheduler subscriptionScheduler)
		{
			return new ColdTaskAsyncValue<T>(taskProvider, observerScheduler, subscriptionScheduler);
		}

		[Obsolete("Use the overload with a scheduler")]
		public static IAsyncValue<Unit> FromTask(Func<Task> taskProvider)
		{
			return FromTask(taskProvider, Umbrella.Concurrency.Schedulers.Default);
		}

		public static IAsyncValue<Unit> FromTask(Func<Task> taskProvider, IScheduler scheduler)
		{
			return FromTask(taskProvider, scheduler, null);
		}

		public static IAsyncValue<Unit> FromTask(Func<Task> taskProvider, IScheduler observerScheduler, IScheduler subscriptionScheduler)
		{
			return new ColdTaskAsyncValue<Unit>(
				() => taskProvider().ContinueWith(t =>
				{
					// The continuation rethrows the faulted task's AggregateException, so the
					// value errors instead of yielding Unit; every other status yields
					// Unit.Default.
					if (t.Status == TaskStatus.Faulted) throw t.Exception;
					return Unit.Default;
				}),
				observerScheduler,
				subscriptionScheduler);
		}

		/// <summary>
		/// Each subscription starts a new task, whose token is cancelled when the subscription is disposed.
		/// </summary>
		public static IAsyncValue<T> FromTask<T>(Func<CancellationToken, Task<T>> taskProvider)
		{
			return FromTask(taskProvider, null);
		}

		public static IAsyncValue<T> FromTask<T>(Func<CancellationToken, Task<T>> taskProvider, IScheduler scheduler)
		{
			var source = Observable.FromAsync(taskProvider);
			return (scheduler == null ? source : source.ObserveOn(scheduler)).AsAsyncValue(addTake1: false);
		}

		public static IAsyncValue<Unit> FromTask(Func<CancellationToken, Task> taskProvider)
		{
			return Observable.FromAsync(taskProvider).AsAsyncValue(addTake1: false);
		}

		public static IAsyncValue<Unit> FromTask(Func<CancellationToken, Task> taskProvider, IScheduler observerScheduler, IScheduler subscriptionScheduler)
		{
			return Observable
				.FromAsync(taskProvider)
				.SubscribeOn(subscriptionScheduler)
				.ObserveOn(observerScheduler)
				.AsAsyncValue(addTake1: false);
		}

		internal static IAsyncValue<T> FromAsync<T>(Func<Task<T>> taskProvider, IScheduler subscriptionScheduler)
		{
			return Observable
				.Create<T>(observer =>
					Scheduler.Schedule(
						subscriptionScheduler,
						() =>
						{
							// The subscription scheduler is installed as the
							// SynchronizationContext while taskProvider runs, so await
							// continuations captured inside the provider resume on that scheduler;
							// the previous context is put back once the provider has returned its
							// task.
							SynchronizationContext previousCtx = SynchronizationContext.Current;
							SynchronizationContext.SetSynchronizationContext(subscriptionScheduler.ToSynchronizationContext());

							try
							{
								taskProvider()
									.ToObservable()
									.Subscribe(observer);
							}
							catch (Exception e)
							{
								observer.OnError(e);
							}
							finally
							{
								SynchronizationContext.SetSynchronizationContext(previousCtx);
							}
						})
				)
				.AsAsyncValue();
		}

		#endregion

		#region Private sub-classes
		/// <summary>
		/// Folds repeated async steps. Each step is requested with the current accumulator, its
		/// value is folded in, and the next step starts from the result. When a step completes
		/// without a value, the last accumulator is emitted once and the stream completes. With
		/// origin 0, steps yielding 3, then 4, then nothing, and an adding composer, the steps run
		/// with 0, 3 and 7, and the observer gets 7.
		/// </summary>
		private class AsyncAggregator<TAccumulator, TSource> : IAsyncValue<TAccumulator>
		{
			private readonly TAccumulator _originSource;
			private readonly Func<TAccumulator, IAsyncValue<TSource>> _source;
			private readonly Func<TAccumulator, TSource, TAccumulator> _accumulatorComposer;

			public AsyncAggregator(TAccumulator originSource, Func<TAccumulator, IAsyncValue<TSource>> source, Func<TAccumulator, TSource, TAccumulator> accumulatorComposer)
			{
				_originSource = originSource;
				_source = source;
				_accumulatorComposer = accumulatorComposer;
			}
			public IDisposable Subscribe(IObserver<TAccumulator> observer)
			{
				// One SerialDisposable tracks the step currently running; assigning each new step
				// disposes the previous one, and disposing the handle stops the chain.
				var fetcherSubscription = new SerialDisposable();

				var initialAccumulator = _originSource;
				FetchNext(fetcherSubscription, initialAccumulator, observer);

				return fetcherSubscription;
			}

			private void FetchNext(SerialDisposable fetcherSubscription, TAccumulator accumulator, IObserver<TAccumulator> observer)
			{
				var lastAccumulator = accumulator;
				// gotValue belongs to one step only, so just a step that ends empty finishes the
				// aggregation, while an error from any step goes straight to the observer.
				bool gotValue = false;

				var currentStep = new SingleAssignmentDisposable();
				fetcherSubscription.Disposable = currentStep;
				currentStep.Disposable = _source(accumulator).Subscribe(
					onNext: next =>
					{
						lastAccumulator = _accumulatorComposer(accumulator, next);
						gotValue = true;

						// The next step starts from inside onNext, so a step that yields several
						// values restarts the chain for each of them, and only the latest stays
						// subscribed.
						FetchNext(fetcherSubscription, lastAccumulator, observer);

					},
					onError: observer.OnError,
					onCompleted: () =>
					{
						if (!gotValue)
						{
							observer.OnNext(lastAccumulator);
							observer.OnCompleted();
						}
					});
			}
		}

		private class ValueAsyncValue<T> : IAsyncValue<T>
		{
			private readonly T _value;
			private readonly IScheduler _scheduler;

			public ValueAsyncValue(T value, IScheduler scheduler)
			{
				_value = value;
				_scheduler = scheduler;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				// Emission is scheduled rather than immediate; disposing the returned handle
				// before it runs suppresses both OnNext and OnCompleted.
				return _scheduler.Schedule(() =>
				{
					observer.OnNext(_value);
					observer.OnCompleted();
				});
			}
		}

		private class EmptyAsyncValue<T> : IAsyncValue<T>
		{
			IScheduler _scheduler;

			public EmptyAsyncValue(IScheduler scheduler)
			{
				this._scheduler = scheduler;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				return observer.OnCompleted(_scheduler);
			}
		}

		private class DeferAsyncValue<T> : IAsyncValue<T>
		{
			private readonly Func<IAsyncValue<T>> _sourceFactory;

			public DeferAsyncValue(Func<IAsyncValue<T>> sourceFactory)
			{
				_sourceFactory = sourceFactory;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				// The factory runs on every Subscribe, so each subscriber gets a fresh source.
				return _sourceFactory().Subscribe(observer);
			}
		}

		private class ColdTaskAsyncValue<T> : IAsyncValue<T>
		{
			private readonly Func<Task<T>> _taskProvider;
			private IScheduler _observerScheduler;
			private IScheduler _subscriptionScheduler;

			public ColdTaskAsyncValue(Func<Task<T>> taskProvider, IScheduler observerScheduler, IScheduler subscriptionScheduler)
			{
				_taskProvider = taskProvider;
				_observerScheduler = observerScheduler;
				_subscriptionScheduler = subscriptionScheduler;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				// With no subscription scheduler the task is created on the subscribing thread;
				// otherwise FromAsync creates it on that scheduler. In both cases results reach
				// the observer through the observer scheduler.
				if (_subscriptionScheduler == null)
				{
					return _taskProvider().ToObservable().ObserveOn(_observerScheduler).Subscribe(observer);
				}
				else
				{
					return AsyncValue
						.FromAsync(_taskProvider, _subscriptionScheduler)
						.ObserveOn(_observerScheduler)
						.Subscribe(observer);
				}
			}
		}

		#endregion
	}
}
