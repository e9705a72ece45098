/*
 * Extension methods that build new observables from existing ones, using Rx operators or
 * Observable.Create. They cover filters and projections, merges that box values or turn an
 * exception stream into a terminal error, and a fallback for sequences that complete empty. Others
 * add hooks that run at subscription, completion or final unsubscription, a Catch that only
 * handles some errors, zipping of Unit streams, timed replay of an enumerable, minimum-gap
 * sampling and projections that replace each other. Each method stands alone. Where a method needs
 * per-subscriber state, such as a flag, a timestamp or a SerialDisposable slot, that state is
 * created inside its Create lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace velneNex.Umbrella.Extensions
{
	/// <summary>
	/// Adds extension methods to the <see cref="IObservable{T}" /> type.
	/// </summary>
	/// <remarks>
	/// These extension methods helpersome transforms and filters similar to LINQ for arrays.
	/// We chose those methods because they are generally useful when working with observables.
	/// </remarks>
	/// <example>
	/// using velneNex.Umbrella.Extensions;
	/// using System;
	/// using System.Threading.Tasks;
	///
	/// public class Program {
	///     static void Main() {
	///         // Projecting an observable into an observable of Unit
	///         // Note that this implicitly imports the namespace System.Reactive (for Unit)
	///         // Output: 
	///         // OnNext(())
	///         // OnCompleted()
	///         TaskEx.Run(() => "t").AsObservable().SelectUnit().Subscribe(Console.WriteLine);
	///     }
	/// }
	/// </example>
	public static class ObservableExtensions
	{
		/// <summary>
		/// Observes the notifications on the given (event loop) scheduler, one after another.
		/// </summary>
		public static IObservable<T> ObserveOnEventLoop<T>(this IObservable<T> source, IScheduler scheduler)
		{
			return source.ObserveOn(scheduler);
		}

		#region Synchronous helpers transforms similar to LINQ

		/// <summary>
		/// Filters an observable to keep only none null values
		/// </summary>
		/// <typeparam name="T">Type of the values that are observed</typeparam>
		/// <param name="observable">Soure observable on which the new observable is based</param>
		public static IObservable<T> Trim<T>(this IObservable<T> observable) where T : class
		{
			// Only references are compared against null, so the where T : class constraint keeps
			// value types out; errors and completion pass through unchanged.
			return from value in observable
				   where value != null
				   select value;
		}

		/// <summary>
		/// Filters an observable to keep only values that equals true.
		/// </summary>
		/// <param name="observable">Soure observable on which the new observable is based</param>
		/// <example>
		/// <code>
		/// var observable = new [] { true, true, false, true }.ToObservable();
		/// observable.WhereTrue().Subscribe(Console.WriteLine);
		/// // Output:
		/// // OnNext(true)
		/// // OnNext(true)
		/// // OnNext(true)
		/// </code>
		///	</example>
		public static IObservable<bool> WhereTrue(this IObservable<bool> observable)
		{
			// The value itself is the predicate, so each true is kept as is and each false is
			// dropped.
			return from x in observable where x select x;
		}

		/// <summary>
		/// Projects an observable into an observable of Unit
		/// </summary>
		/// <typeparam name="T">The type of values that are observed by the <paramref name="observable"/>.</typeparam>
		/// <param name="observable">Source observable to project into a Unit observable.</param>
		/// <returns>An observable of Unit, publishing one value for each value of the <paramref name="observable"/>.</returns>
		/// <example>
		/// using velneNex.Umbrella.Extensions;
		/// using System;
		/// using System.Threading.Tasks;
		///
		/// public class Program {
		///     static void Main() {
		///         // Projecting an observable into an observable of Unit
		///         // Note that this implicitly imports the namespace System.Reactive (for Unit)
		///         // Output: 
		///         // OnNext(())
		///         // OnCompleted()
		///         TaskEx.Run(() => "t").AsObservable().SelectUnit().Subscribe(Console.WriteLine);
		///     }
		/// }
		/// </example>
		public static IObservable<Unit> SelectUnit<T>(this IObservable<T> observable)
		{
			// Each source value, null included, becomes one Unit.Default, so the count and timing
			// of values are kept and only their content is dropped; errors and completion pass
			// through.
			return from _ in observable select Unit.Default;
		}

		/// <summary>
		/// Filters an observable to keep only values that equals false.
		/// </summary>
		/// <param name="observable">Soure observable on which the new observable is based</param>
		/// <example>
		/// <code>
		/// var observable = new [] { true, true, false, false, true }.ToObservable();
		/// observable.WhereFalse().Subscribe(Console.WriteLine);
		/// // Output:
		/// // OnNext(false)
		/// // OnNext(false)
		/// </code>
		///	</example>
		public static IObservable<bool> WhereFalse(this IObservable<bool> observable)
		{
			// Negating the value keeps each false and drops each true; errors and completion pass
			// through.
			return from x in observable where !x select x;
		}

		/// <summary>
		/// Merges two observables of different types in an observable of type object.
		/// </summary>
		/// <typeparam name="T1">Type of the values in the first observable.</typeparam>
		/// <typeparam name="T2">Type of the values in the second observable.</typeparam>
		/// <param name="left">First observable.</param>
		/// <param name="right">Second observable.</param>
		/// <returns>An observable merging the values of both observables.</returns>
		public static IObservable<object> MergeAsObject<T1, T2>(this IObservable<T1> left, IObservable<T2> right)
		{
			// Each side is cast to object before Merge, which boxes value types; the result
			// completes only after both sides complete, and an error from either side ends it at
			// once.
			return left.Select(i => (object)i).Merge(right.Select(i => (object)i));
		}

		/// <summary>
		/// Merges two observables of the same type and a that generates exceptions.
		/// </summary>
		/// <typeparam name="T">Type of the values in the first and second observables.</typeparam>
		/// <typeparam name="TException">Type of the exceptions in the third observable.</typeparam>
		/// <param name="source">First observable.</param>
		/// <param name="exception">Second observable that wants to throw exceptions.</param>
		/// <returns>
		/// An observable that merges the values of the <paramref name="source"/> observable.
		/// An exception from the <paramref name="exception"/> observable also terminates the
		/// returned observable.
		/// </returns>
		public static IObservable<T> MergeException<T, TException>(this IObservable<T> source, IObservable<TException> exception)
			where TException : Exception
		{
			// The source is materialized so its values and completion become notifications, and
			// each exception value becomes an OnError notification; after Merge, Dematerialize
			// ends the result at the first OnError or at the source's OnCompleted, so the source
			// completing ends the result even while the exception stream is still open, while the
			// exception stream completing ends nothing.
			return source.Materialize().Merge(exception.Select(Notification.CreateOnError<T>)).Dematerialize<T>();
		}
		#endregion

		#region Observable utilities (Do, Catch, Subscribe)

		/// <summary>
		/// Like Rx Do, but invokes <paramref name="other"/> if no value was published.
		/// </summary>
		public static IObservable<T> WhenEmpty<T>(this IObservable<T> observable, IObservable<T> other)
		{
			// The same other instance is handed back each time a subscriber needs the fallback.
			return observable.WhenEmpty(() => other);
		}

		/// <summary>
		/// Like Rx Do, but invokes <paramref name="other"/> if no value was published.
		/// </summary>
		public static IObservable<T> WhenEmpty<T>(this IObservable<T> observable, Func<IObservable<T>> other)
		{
			// gotValue and disposables are created per subscriber, so each subscription decides on
			// its own whether it needs the fallback.
			return Observable.Create<T>(observer =>
			{
				var gotValue = false;
				var disposables = new CompositeDisposable();

				observable.Subscribe(
					value =>
					{
						gotValue = true;
						observer.OnNext(value);
					},
					observer.OnError,
					() =>
					{
						// A source that published at least one value completes normally, and one
						// that completed empty switches to other(), which is only called here; if
						// disposables is already disposed the subscriber has left, so completion
						// is forwarded instead of starting the fallback. Errors never reach this
						// branch and go straight to the observer.
						if (gotValue || disposables.IsDisposed)
						{
							observer.OnCompleted();
						}
						else
						{
							// The fallback subscription joins disposables, so one Dispose stops
							// whichever of source or fallback is running. Example: an empty source
							// with other returning Return(5) yields OnNext(5), OnCompleted.
							other().Subscribe(observer).DisposeWith(disposables);
						}
					})
				.DisposeWith(disposables);

				return disposables;
			});
		}

		/// <summary>
		/// Like Rx Do, but allows to capture the subscription.
		/// </summary>
		public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> observable, Action action)
		{
			return Observable.Create<T>(observer =>
			{
				// The source is subscribed before action runs, so a synchronous source may already
				// have published and completed by the time action is called.
				var subscription = observable.Subscribe(observer);
				action();
				return subscription;
			});
		}

		/// <summary>
		/// Like Rx Do, but allows to capture the subscription.
		/// </summary>
		public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> observable, Action<IDisposable> action)
		{
			return Observable.Create<T>(observer =>
			{
				var subscription = observable.Subscribe(observer);
				// The action receives the source subscription itself; disposing it there stops the
				// observer from receiving further notifications.
				action(subscription);
				return subscription;
			});
		}

		/// <summary>
		/// Like Rx Do, but allows to capture the subscription.
		/// </summary>
		public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> observable, Func<IDisposable> func)
		{
			return Observable.Create<T>(observer =>
			{
				var subscription = observable.Subscribe(observer);
				var externalDisposable = func();

				// Disposing the returned CompositeDisposable ends the source subscription and also
				// disposes whatever func returned.
				return new CompositeDisposable(subscription, externalDisposable);
			});
		}

		/// <summary>
		/// Like Rx Publish().RefCount() but with a "finally" handler.
		/// </summary>
		/// <remarks>
		/// The <paramref name="actionOrLastUnsubscribe"/> is executed as soon as the subscription to the
		/// <paramref name="observable"/> stops, wether it ending in error/completion or if it was disposed.
		/// 
		/// The <paramref name="observable"/> is subscribed as soon as the first observer subscribes to the
		/// returned observable, and will be unsubscribed when all observers unsubscribed.
		/// If a new observer subscribes, the subscription to the <paramref name="observable"/> is restarted.
		/// </remarks>
		public static IObservable<T> PublishAndMonitorUnsubscribe<T>(this IObservable<T> observable, Action actionOrLastUnsubscribe)
		{
			// Finally sits before Publish, so it runs once per shared source subscription, either
			// when RefCount drops it after the last observer leaves or when the source ends, not
			// once per observer.
			return observable.Finally(actionOrLastUnsubscribe).Publish().RefCount();
		}

		/// <summary>
		/// Pushes a unit into this observer.
		/// </summary>
		public static void OnNext(this IObserver<Unit> observer)
		{
			observer.OnNext(Unit.Default);
		}

		/// <summary>
		/// Captures the exceptions of a specific type that match a condition from the observable sequence and uses an exception
		/// handler to continue the sequence with a different sequence.
		/// </summary>
		/// <returns>
		/// Observable sequence containing the source sequence's elements, followed by the elements of a handler sequence
		/// in case of an exception of a specific type.
		///  </returns>
		/// <param name="source">Source sequence.</param>
		/// <param name="handler">Exception handler function.</param>
		/// <param name="exceptionFilter">Exception filter delegate, error is swollowed only if this filter returns true.</param>
		/// <typeparam name="TSource">Type of the sequence's elements contained by the source parameter.</typeparam>
		/// <typeparam name="TException">Type of the exceptions captured by the exception handler.</typeparam>
		public static IObservable<TSource> Catch<TSource, TException>(this IObservable<TSource> source, Func<TException, bool> exceptionFilter, Func<TException, IObservable<TSource>> handler)
			where TException : Exception
		{
			// Argument checks run when Catch is called, before any subscription exists.
			if (source == null)
				throw new ArgumentNullException("source");
			if (handler == null)
				throw new ArgumentNullException("handler");

			return new CatchFilterObservable<TSource, TException>(source, exceptionFilter, handler);
		}

		/// <summary>
		/// Each Subscribe runs the source once; an error that is a TException accepted by
		/// exceptionFilter is replaced by the sequence handler returns, while any other error, or
		/// any error from that handler sequence, reaches the observer unchanged.
		/// </summary>
		class CatchFilterObservable<TSource, TException> : IObservable<TSource>
			where TException : Exception
		{
			private readonly IObservable<TSource> source;
			private readonly Func<TException, bool> exceptionFilter;
			private readonly Func<TException, IObservable<TSource>> handler;

			public CatchFilterObservable(IObservable<TSource> source, Func<TException, bool> exceptionFilter, Func<TException, IObservable<TSource>> handler)
			{
				this.source = source;
				this.exceptionFilter = exceptionFilter;
				this.handler = handler;
			}

			/// <summary>Subscribes the observer.</summary>
			/// <returns>A disposable that the caller can dispose to unsubscribe.</returns>
			/// <param name="observer">Observer to subscribe.</param>
			public IDisposable Subscribe(IObserver<TSource> observer)
			{
				// Holds the source subscription and, after a handled error, the handler's
				// subscription too, so one Dispose stops both.
				var returnSubscription = new CompositeDisposable();

				source.Subscribe(
					observer.OnNext,
					exception =>
					{
						var handled = exception as TException;
						// The as cast yields null for other exception types, which skips the
						// filter and falls through to OnError. Example: with TException as
						// TimeoutException, an InvalidOperationException is forwarded as is, while
						// a TimeoutException that passes the filter switches to the handler's
						// sequence.
						if (handled != null && exceptionFilter(handled))
						{
							IObservable<TSource> observable;
							try
							{
								observable = handler(handled);
							}
							catch (Exception ex)
							{
								// An exception thrown by handler itself ends the sequence as that
								// exception instead of escaping from the source's OnError
								// callback.
								observer.OnError(ex);
								return;
							}

							// The handler sequence is subscribed with the same observer, so its
							// values, completion and errors flow on without another filter.
							observable.Subscribe(observer)
								.DisposeWith(returnSubscription);
							return;
						}

						observer.OnError(exception);
					},
					observer.OnCompleted)
				.DisposeWith(returnSubscription);

				return returnSubscription;
			}
		}

		#endregion

		#region Zipping units 

		/// <summary>
		/// Given a sequence of observable Unit, returns a sequence of Unit which completes once each input observable completed.
		/// </summary>
		/// <returns>A sequence of Unit which completes once each input observable completed.</returns>
		/// <param name="items">Items of the sequence to zip.</param>
		public static IObservable<Unit> Zip(this IEnumerable<IObservable<Unit>> items)
		{
			// The input is copied to an array once so it is enumerated a single time. An empty
			// input gives a null firstItem, and Aggregate over no further items then returns null
			// rather than an observable.
			var allItems = items.ToArray();
			var firstItem = allItems.FirstOrDefault();

			// Zips pairwise from left to right. Example: a, b, c becomes a.Zip(b).Zip(c), which
			// publishes its n-th Unit only after all three have published their n-th value, so it
			// publishes as many Units as the shortest input.
			return allItems.Skip(1).Aggregate(firstItem, (previous, current) => previous.Zip(current));
		}

		/// <summary>
		/// Given a sequence of observable Unit, returns a sequence of Unit which completes once left and right observables completed.
		/// </summary>
		/// <returns>A sequence of Unit which completes once left and right observables completed.</returns>
		/// <param name="left">First observable to zip</param>
		/// <param name="right">Second observable to zip</param>
		public static IObservable<Unit> Zip(this IObservable<Unit> left, IObservable<Unit> right)
		{
			// Both values are Unit, so keeping the left one loses nothing; Zip pairs values by
			// position.
			return left.Zip(right, (a, _) => a);
		}

		/// <summary>
		/// Given a sequence of observable Unit, returns a sequence of Unit which completes once left and/or right
		/// observables completed.
		/// </summary>
		/// <returns>A sequence of Unit which completes once left and/or right observables completed.</returns>
		/// <param name="first">Items of the sequence to zip after <paramref name="others"/>.</param>
		/// <param name="others">Other items to zip after <paramref name="first"/>.</param>
		public static IObservable<Unit> Zip(this IObservable<Unit> first, params IObservable<Unit>[] others)
		{
			// With no others, first is returned as it is.
			return others.Aggregate(first, (previous, current) => previous.Zip(current));
		}

		#endregion

		#region Observable utilities (IList<T> Results, Concat, Lazy, and Merge)

		/// <summary>
		/// Executes a action or function on Observable.OnCompleted.
		/// </summary>
		/// <typeparam name="T">The observable type of T.</typeparam>
		/// <param name="source">The observable source of T.</param>
		/// <param name="onCompleted">The action to execute on Observable.OnCompleted.</param>
		/// <returns>An Observable source of T with OnCompleted action.</returns>
		public static IObservable<T> FinallyWithNoError<T>(this IObservable<T> source, Action onCompleted)
		{
			// Do records an error before Finally runs, so onCompleted is skipped after an error;
			// Finally also runs when the subscription is disposed, so onCompleted runs on disposal
			// as well as on completion.
			return Observable.Defer(() =>
			{
				var errorOccured = false;
				return source
					.Do(_ => { }, err => errorOccured = true)
					.Finally(() =>
					{
						if (!errorOccured)
						{
							onCompleted();
						}
					});
			});
		}

		/// <summary>
		/// Converts a sequence of elements as an observable source bse on a timer and a scheduler.
		/// </summary>
		[Obsolete("Use other overload with explicit scheduler", error: true)]
		public static IObservable<T> ToObservableWithDelay<T>(this IEnumerable<T> source, TimeSpan dueTime, TimeSpan period)
		{
			// Always throws; Obsolete with error set to true already turns any call into a compile
			// error.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Converts a sequence of elements as an observable source bse on a timer and a scheduler.
		/// </summary>
		public static IObservable<T> ToObservableWithDelay<T>(this IEnumerable<T> source, TimeSpan dueTime, TimeSpan period, IScheduler scheduler)
		{
			// Using creates the enumerator per subscription and disposes it when the sequence ends
			// or is disposed; each timer tick advances it and publishes Current, and the first
			// tick where MoveNext returns false completes the sequence. Example: a, b, c with
			// dueTime 1 s and period 2 s publish at 1, 3 and 5 s and complete at 7 s.
			return Observable.Using(() => source.GetEnumerator(), enumerator => Observable.Timer(dueTime, period, scheduler)
				.TakeWhile(_ => enumerator.MoveNext())
				.Select(_ => enumerator.Current)
			);
		}

		/// <summary>
		/// Handles an AsyncValue which the value T is of no interest.
		/// (ie. we do not care if the value is true, sucessful, failed, inprogress, whatever, error will be propaged as exceptions)
		/// </summary>
		public static IAsyncValue<Unit> SelectCompletedAsUnit<T>(this IObservable<T> source)
		{
			// Values are ignored; when the source completes, one Unit is published and then
			// completion, so even an empty source yields a Unit. Source errors are forwarded
			// unchanged.
			return Observable.Create<Unit>(observer =>
				source.Subscribe(next => { }, observer.OnError, () => { observer.OnNext(); observer.OnCompleted(); })
			).AsAsyncValue<Unit>();
		}

		/// <summary>
		/// Subscribes an element handler and an exception handler to an observable sequence. Specifies the minimum gap between two different values.
		/// </summary>
		/// <param name="source">The source sequence.</param>
		/// <param name="minDelayBetweenElements">The minimum time between the publication of two elements.</param>
		/// <param name="scheduler">The scheduler to use for managing delay</param>
		/// <returns>An observable of <typeparamref name="T"/>.</returns>
		public static IObservable<T> MinDelaySample<T>(this IObservable<T> source, TimeSpan minDelayBetweenElements, IScheduler scheduler)
		{
			return Observable.Create<T>(observer =>
			{
				// Earliest time the next value may be published; MinValue lets the first value be
				// scheduled at once, since that time is already past.
				var nextValueTimeStamp = DateTimeOffset.MinValue;

				// Holds the one pending scheduled value; assigning a new one disposes the
				// previous, so only the latest value waiting within a gap is published.
				var serial = new SerialDisposable();
				// Example with a 100 ms gap: A at 0 ms is published at once and moves the
				// timestamp to 100 ms; B at 30 ms and C at 60 ms are both scheduled for 100 ms, C
				// replaces B, and only C is published at 100 ms. Finally disposes serial when the
				// source ends or the subscription is disposed, so a value still waiting then is
				// dropped, and completion or error is forwarded at once.
				return source
					.Finally(serial.Dispose)
					.Subscribe(
						value => serial.Disposable = scheduler.Schedule(nextValueTimeStamp, () =>
						{
							// The timestamp moves only when a value is actually published, so the
							// gap is measured from the last publication on the scheduler's clock.
							nextValueTimeStamp = scheduler.Now + minDelayBetweenElements;
							observer.OnNext(value);
						}),
						observer.OnError,
						observer.OnCompleted);
			});
		}

		/// <summary>
		/// Returns a new observable sequence that mirrors its given source but whose first element comes from the given seed.
		/// </summary>
		/// <typeparam name="T">Type of the values being handled by the observable.</typeparam>
		/// <param name="source">Thhe source observable.</param>
		/// <param name="initialValue">Range of values that will replace any previously published values.</param>
		/// <returns>Observable that mirrors its source, besides its first element.</returns>
		public static IObservable<T> StartWith<T>(this IObservable<T> source, IAsyncValue<T> initialValue)
		{
			// Concat subscribes to source only after initialValue completes, so values a running
			// source publishes before then are not seen, and an initialValue that never completes
			// keeps source from being subscribed at all.
			return initialValue.Concat(source);
		}

		/// <summary>
		/// Returns a new observable sequence that mirrors its given source but whose first element comes from the given seed.
		/// </summary>
		/// <typeparam name="T">Type of the values being handled by the observable.</typeparam>
		/// <param name="source">Thhe source observable.</param>
		/// <param name="initialValue">Range of values that will replace any previously published values.</param>
		/// <param name="scheduler">Scheduler on which <paramref name="initialValue"/> will be invoked.</param>
		/// <returns>Observable that mirrors its source, besides its first element.</returns>
		public static IObservable<T> StartWith<T>(this IObservable<T> source, Func<T> initialValue, IScheduler scheduler)
		{
			// initialValue is wrapped by AsyncValue.DeferredStart with the scheduler and then
			// passed to the IAsyncValue overload.
			return source.StartWith(AsyncValue.DeferredStart(initialValue, scheduler));
		}

		/// <summary>
		/// Projects each element of an observable sequence into a new form using the previous value and the element itself.
		/// </summary>
		/// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
		/// <typeparam name="TResult">The type of the elements in the result sequence, obtained by using the selector function.</typeparam>
		/// <param name="source">The source observable.</param>
		/// <param name="selector">The function projecting a new element in the output observable from the previous and the current elements in the input observable.</param>
		/// <returns>An observable with the <paramref name="selector"/> applied to the value.</returns>
		public static IObservable<TResult> SelectWithPreviousValue<T, TResult>(
			this IObservable<T> source,
			Func<T, T, TResult> selector)
		{
			// previousValue starts at default(T), so the first call receives that default as its
			// previous value. Example with ints 5, 7, 9: selector sees (0, 5), (5, 7), then (7,
			// 9).
			return Observable.Defer(() =>
			{
				var previousValue = default(T);

				return source.Select(
					currentVal =>
					{
						// The old value is read before being overwritten so selector gets the previous
						// and current pair.
						var previous = previousValue;
						previousValue = currentVal;
						return selector(previous, currentVal);
					});
			});
		}

		/// <summary>
		/// Projects each element of an observable sequence to an observable sequence and merges the resulting observable sequences into one
		/// observable sequence, the projections of the values received of the source observable are disposed when a new value is received.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements in the source sequence.</typeparam>
		/// <typeparam name="TResult">The type of the elements in the observable sequences obtained by running the selector function in the source sequence.</typeparam>
		/// <param name="source">A sequence of values to project.</param>
		/// <param name="selector">A transform function to apply to each element.</param>
		/// <returns>An observable sequence whose elements are the result of invoking the transform function on each element of source given it's previous value is disposed before invoking the function on the new value.</returns>
		public static IObservable<TResult> SelectManyDisposePrevious<TSource, TResult>(this IObservable<TSource> source, Func<TSource, IObservable<TResult>> selector)
		{
			return Observable.Create<TResult>(observer =>
			{
				// Holds the subscription to the projection of the latest source value; assigning a
				// new one disposes the earlier projection.
				var serialDisposable = new SerialDisposable();
				// Finally disposes the current projection when the source ends or is disposed, so
				// the result completes with the source and no projected value arrives after that.
				return source
					.Finally(serialDisposable.Dispose)
					.Subscribe(
						next =>
						{
							// Projection completion is ignored, so only the source decides
							// completion, while a projection error ends the result. Example:
							// values a then b first subscribe selector(a); on b, selector(b) is
							// subscribed and only then assigned, which disposes selector(a), so
							// both are briefly live.
							serialDisposable.Disposable = selector(next).Subscribe(observer.OnNext, observer.OnError, () => { });
						},
						observer.OnError,
						observer.OnCompleted);
			});
		}

		#endregion
	}
}
