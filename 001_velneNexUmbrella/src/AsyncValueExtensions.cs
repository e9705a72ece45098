/*
 * Converts observables, tasks and Windows Runtime async operations into IAsyncValue, and chains,
 * projects and merges such values. Conversions from arbitrary observables cut the stream to one
 * item, while sources and operators that already yield at most one item skip that cut through the
 * internal addTake1 overload. SelectValue chains a second async value, or a task built from the
 * first result, after the first one. Its task-based overloads wrap each task in
 * AsyncValue.FromTask, so a task starts once per source value rather than eagerly. Merge and
 * Concat return plain observables, because combining several values can yield many results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella
{
	/// <summary>
	/// Declares a set of extensions allowing creation and manipulation of IAsyncValue.
	/// </summary>
	public static class AsyncValueExtensions
	{
		public static IAsyncValue<T> AsAsyncValue<T>(this IObservable<T> observable)
		{
			return new AsyncValueDecorator<T>(observable, true);
		}

		/// <summary>
		/// This overload is internal so that library operators which already guarantee a single
		/// item can avoid an extra Take(1) layer.
		/// </summary>
		internal static IAsyncValue<T> AsAsyncValue<T>(this IObservable<T> observable, bool addTake1)
		{
			return new AsyncValueDecorator<T>(observable, addTake1);
		}

		public static IAsyncValue<Unit> SelectValueUnit<T>(this IObservable<T> observable)
		{
			// SelectUnit maps each item to Unit, and the public AsAsyncValue then keeps only the
			// first.
			return Extensions.ObservableExtensions.SelectUnit(observable)
				.AsAsyncValue();
		}

		public static IAsyncValue<TResult> SelectValue<TSource, TResult>(this IAsyncValue<TSource> asyncValue, Func<TSource, IAsyncValue<TResult>> selector)
		{
			// SelectMany subscribes to the selected value once the source yields; with a
			// single-result source and selector the output has one item, so no Take(1) is added.
			return asyncValue
				.SelectMany(v => selector(v))
				.AsAsyncValue(addTake1: false);
		}

		/// <summary>
		/// Returns an async value containing a new value projected using the select function.
		/// </summary>
		/// <param name="source">The source async value.</param>
		/// <param name="selector">The <see cref="Func&lt;TSource,TResult&gt;"/> function.</param>
		/// <returns>Returns an async value projected using .</returns>
		public static IAsyncValue<TResult> Select<TSource, TResult>(this IAsyncValue<TSource> source, Func<TSource, TResult> selector)
		{
			// Observable.Select is named directly so that the call does not resolve back to this
			// method.
			return Observable.Select(source, selector).AsAsyncValue(false);
		}

		/// <summary>
		/// Returns an async value of Unit from an async value.
		/// </summary>
		/// <typeparam name="T">The type of the observable sequence elements.</typeparam>
		public static IAsyncValue<Unit> SelectUnit<T>(this IAsyncValue<T> observable)
		{
			return observable.Select(_ => Unit.Default);
		}

		public static IObservable<T> Merge<T>(this IEnumerable<IAsyncValue<T>> asyncValues)
		{
			// OfType re-types each value as IObservable<T> and skips null entries; the merged
			// stream emits in arrival order and ends when every value has ended.
			return asyncValues
				.OfType<IObservable<T>>()
				.Merge();
		}

		public static IObservable<T> Concat<T>(this IEnumerable<IAsyncValue<T>> asyncValues)
		{
			// Concat subscribes to each value only after the previous one completes, so results
			// keep the sequence order and later work starts late.
			return asyncValues
				.OfType<IObservable<T>>()
				.Concat();
		}

		/// <summary>
		/// Returns an async value to an async operation.
		/// </summary>
		/// <typeparam name="T">The type of the async value.</typeparam>
		/// <returns>Returns an async value corresponding to the async operation.</returns>
		public static IAsyncValue<T> AsAsyncValue<T>(this global::Windows.Foundation.IAsyncOperation<T> operation)
		{
			// The task from AsTask yields at most one item, so no Take(1) is needed.
			return new AsyncValueDecorator<T>(operation.AsTask().ToObservable(), addTake1: false);
		}

		#region Requires 'Schedulers'
		/// <summary>
		/// Returns an async value to a Task.
		/// </summary>
		/// <typeparam name="T">The type of the async value.</typeparam>
		/// <returns>Returns an async value corresponding to the Task.</returns>
		public static IAsyncValue<T> AsAsyncValue<T>(this Task<T> task)
		{
			return new AsyncValueDecorator<T>(task.ToObservable(), addTake1: false);
		}

		/// <summary>
		/// Returns an async value to a Task.
		/// </summary>
		/// <typeparam name="T">The type of the async value.</typeparam>
		/// <returns>Returns an async value corresponding to the Task.</returns>
		public static IAsyncValue<Unit> AsAsyncValue(this Task task)
		{
			// The plain task yields Unit on success.
			return new AsyncValueDecorator<Unit>(task.ToObservable(), addTake1: false);
		}

		[Obsolete("Use the overload with a scheduler")]
		public static IAsyncValue<TResult> SelectValue<TSource, TResult>(this IAsyncValue<TSource> asyncValue, Func<TSource, Task<TResult>> selector)
		{
			// Each source value creates a fresh task through the obsolete FromTask overload, which
			// delivers results on the default scheduler.
			return asyncValue.SelectValue(v => AsyncValue.FromTask(() => selector(v)));
		}
		[Obsolete("Use the overload with a scheduler")]
		public static IAsyncValue<Unit> SelectValue<TSource>(this IAsyncValue<TSource> asyncValue, Func<TSource, Task> selector)
		{
			return asyncValue.SelectValue(v => AsyncValue.FromTask(() => selector(v)));
		}

		public static IAsyncValue<TResult> SelectValue<TSource, TResult>(this IAsyncValue<TSource> asyncValue, Func<TSource, Task<TResult>> selector, IScheduler scheduler)
		{
			// The scheduler becomes the observer scheduler of FromTask, and the task is created on
			// the thread where the source value arrives.
			return asyncValue.SelectValue(v => AsyncValue.FromTask(() => selector(v), scheduler));
		}

		public static IAsyncValue<Unit> SelectValue<TSource>(this IAsyncValue<TSource> asyncValue, Func<TSource, Task> selector, IScheduler scheduler)
		{
			return asyncValue.SelectValue(v => AsyncValue.FromTask(() => selector(v), scheduler));
		}
		#endregion
	}
}
