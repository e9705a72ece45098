using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Extensions
{
	public static class ObservableSelectExtensions
	{
		/// <summary>
		/// Like SelectMany; with skipSubsequent, the values that come while a projection runs are skipped.
		/// </summary>
		public static IObservable<TResult> SkipWhileSelectMany<TSource, TResult>(this IObservable<TSource> source, Func<TSource, IObservable<TResult>> selector, bool skipSubsequent)
		{
			return Observable.Defer(() =>
			{
				var running = 0;
				return source.SelectMany(value =>
				{
					if (skipSubsequent && Interlocked.CompareExchange(ref running, 1, 0) == 1)
					{
						return Observable.Empty<TResult>();
					}
					return selector(value).Finally(() => running = 0);
				});
			});
		}

		/// <summary>
		/// The value that the subject replays, or, while it replays null, the value of the factory, which the subject then keeps.
		/// </summary>
		public static IAsyncValue<T> LazyValue<T>(this ISubject<T> subject, Func<IAsyncValue<T>> factory, IScheduler scheduler)
			where T : class
		{
			return subject
				.FirstAsync()
				.SelectMany(value => value != null
					? Observable.Return(value, scheduler)
					: factory().Do(subject.OnNext))
				.AsAsyncValue();
		}

		/// <summary>
		/// Starts with the value of the task that the factory starts on the scheduler. The source is
		/// subscribed at once, and its values follow that first value.
		/// </summary>
		public static IObservable<T> StartWith<T>(this IObservable<T> source, Func<Task<T>> initialValue, IScheduler scheduler)
		{
			return Observable.Create<T>(observer =>
			{
				var replay = source.Replay();
				var connection = replay.Connect();
				return new CompositeDisposable(Observable.FromAsync(initialValue, scheduler).Concat(replay).Subscribe(observer), connection);
			});
		}

		/// <summary>
		/// Like Rx Do, where onAnyCompleted runs when the source ends, by completion or by error (after onError).
		/// </summary>
		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext = null, Action onAnyCompleted = null, Action<Exception> onError = null)
		{
			return source.Do(
				onNext ?? (_ => { }),
				e =>
				{
					onError?.Invoke(e);
					onAnyCompleted?.Invoke();
				},
				() => onAnyCompleted?.Invoke());
		}

		/// <summary>
		/// Shares one subscription to the source while it has subscribers, replaying the last value to those that come later.
		/// </summary>
		public static IObservable<T> ReplayOneRefCount<T>(this IObservable<T> source, IScheduler scheduler)
		{
			return source.Replay(1, scheduler).RefCount();
		}

		/// <summary>
		/// The first value as a task, cancelled with the token.
		/// </summary>
		public static Task<T> FirstAsync<T>(this IObservable<T> source, CancellationToken ct)
		{
			return source.FirstAsync().ToTask(ct);
		}
	}
}
