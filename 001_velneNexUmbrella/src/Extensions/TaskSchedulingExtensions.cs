using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Extensions
{
	public static class TaskSchedulingExtensions
	{
		/// <summary>
		/// The result of the task, given on the synchronization context that is current now (if any).
		/// </summary>
		public static IObservable<T> ToObservableWithCurrentSynchronizationContext<T>(this Task<T> task)
		{
			var context = SynchronizationContext.Current;
			var source = task.ToObservable();
			return context == null ? source : source.ObserveOn(context);
		}

		public static IObservable<Unit> ToObservableWithCurrentSynchronizationContext(this Task task)
		{
			var context = SynchronizationContext.Current;
			var source = task.ToObservable();
			return context == null ? source : source.ObserveOn(context);
		}

		/// <summary>
		/// Starts the task on the scheduler.
		/// </summary>
		public static IDisposable Schedule(this IScheduler scheduler, Func<Task> taskFactory)
		{
			return scheduler.ScheduleAsync((s, ct) => taskFactory());
		}

		/// <summary>
		/// Runs the function on the scheduler and gives its result.
		/// </summary>
		public static Task<T> Run<T>(this IScheduler scheduler, Func<CancellationToken, Task<T>> function, CancellationToken ct)
		{
			var result = new TaskCompletionSource<T>();
			var subscription = scheduler.ScheduleAsync(async (s, ct2) =>
			{
				try
				{
					result.TrySetResult(await function(ct2));
				}
				catch (Exception e)
				{
					result.TrySetException(e);
				}
			});
			ct.Register(() =>
			{
				subscription.Dispose();
				result.TrySetCanceled();
			});
			return result.Task;
		}

		/// <summary>
		/// Runs the task of each value, cancelling the task of the previous one.
		/// </summary>
		public static IObservable<TResult> SelectManyDisposePrevious<TSource, TResult>(this IObservable<TSource> source, Func<TSource, CancellationToken, Task<TResult>> selector)
		{
			return source.SelectManyDisposePrevious(value => Observable.FromAsync(ct => selector(value, ct)));
		}

		/// <summary>
		/// Holds the values while the gate says it is closed, and lets them through (held ones first) while it is open.
		/// </summary>
		public static IObservable<T> GatedBuffer<T>(this IObservable<T> source, IObservable<bool> isClosed)
		{
			return Observable.Create<T>(observer =>
			{
				var gate = new object();
				var closed = true;
				var held = new List<T>();

				var gateSubscription = isClosed.Subscribe(isNowClosed =>
				{
					T[] released;
					lock (gate)
					{
						closed = isNowClosed;
						released = closed ? new T[0] : held.ToArray();
						if (!closed)
						{
							held.Clear();
						}
					}
					released.ForEach(observer.OnNext);
				});

				var sourceSubscription = source.Subscribe(
					value =>
					{
						lock (gate)
						{
							if (closed)
							{
								held.Add(value);
								return;
							}
						}
						observer.OnNext(value);
					},
					observer.OnError,
					observer.OnCompleted);

				return new CompositeDisposable(gateSubscription, sourceSubscription);
			});
		}
	}
}
