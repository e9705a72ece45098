/*
 * Extension methods that deliver one OnNext, OnError or OnCompleted call to an observer through an
 * IScheduler instead of calling it directly. Each checks its scheduler, and the selector where
 * there is one, with Validation().NotNull, then schedules a closure and returns the scheduler's
 * disposable. Disposing that disposable before the work runs cancels the call.
 */
using velneNex.Umbrella.Extensions;
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Observables
{
	/// <summary>
	/// This class contains methods that help with common scenario related to observables.
	/// </summary>
	public static class ObserverExtensions
	{
		/// <summary>
		/// Calls the observer's OnNext method on the specified scheduler.
		/// </summary>
		/// <typeparam name="T">The type of the values being observed.</typeparam>
		/// <param name="observer">Observer on which the OnNext method is called.</param>
		/// <param name="scheduler">Scheduler on which the observer's OnNext method is called.</param>
		/// <param name="value">Value passed through the observer's OnNext method.</param>
		/// <returns>The disposable returned by the call to Schedule on the specified scheduler.</returns>
		public static IDisposable OnNext<T>(this IObserver<T> observer, IScheduler scheduler, T value)
		{
			scheduler.Validation().NotNull("scheduler");

			// value is captured now, and the observer receives it whenever the scheduler runs the
			// work.
			return scheduler.Schedule(() => observer.OnNext(value));
		}

		/// <summary>
		/// Calls the observer's OnNext method on the specified scheduler.
		/// </summary>
		/// <typeparam name="T">The type of the values being observed.</typeparam>
		/// <param name="observer">Observer on which the OnNext method is called.</param>
		/// <param name="scheduler">Scheduler on which the observer's OnNext method is called.</param>
		/// <param name="valueSelector">Value selector which will evaluate the value to pass in the observer's OnNext method.</param>
		/// <returns>The disposable returned by the call to Schedule on the specified scheduler.</returns>
		public static IDisposable OnNext<T>(this IObserver<T> observer, IScheduler scheduler, Func<T> valueSelector)
		{
			scheduler
				.Validation().NotNull("scheduler");

			valueSelector
				.Validation().NotNull("valueSelector");

			// Unlike the overload taking a value, valueSelector runs inside the scheduled work on
			// the scheduler, so the value is computed only at delivery and not at all if the work
			// is cancelled first; an exception it throws is raised there, not to the caller.
			return scheduler.Schedule(() => observer.OnNext(valueSelector()));
		}

		/// <summary>
		/// Calls the observer's OnError method on the specified scheduler.
		/// </summary>
		/// <typeparam name="T">The type of the elements being observed.</typeparam>
		/// <param name="observer">Observer on which the OnError method is called.</param>
		/// <param name="scheduler">Scheduler on which the observer's OnError method is called.</param>
		/// <param name="error">Error passed through the observer's OnError method.</param>
		/// <returns>The disposable returned by the call to Schedule on the specified scheduler.</returns>
		public static IDisposable OnError<T>(this IObserver<T> observer, IScheduler scheduler, Exception error)
		{
			scheduler.Validation().NotNull("scheduler");

			// error is captured now and passed to OnError when the scheduler runs the work.
			return scheduler.Schedule(() => observer.OnError(error));
		}

		/// <summary>
		/// Calls the observer's OnCompleted method on the specified scheduler.
		/// </summary>
		/// <typeparam name="T">The type of the elements being observed.</typeparam>
		/// <param name="observer">Observer on which the OnCompleted method is called.</param>
		/// <param name="scheduler">Scheduler on which the observer's OnCompleted method is called.</param>
		/// <returns>The disposable returned by the call to Schedule on the specified scheduler.</returns>
		public static IDisposable OnCompleted<T>(this IObserver<T> observer, IScheduler scheduler)
		{
			scheduler.Validation().NotNull("scheduler");

			return scheduler.Schedule(() => observer.OnCompleted());
		}
	}
}
