using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Views.Activities;
using velneNex.Umbrella.Views.Activities.Plugins;
using velneNex.Umbrella.Views.Services;

namespace velneNex.Umbrella.Extensions
{
	public static class NavigationHelperExtensions
	{
		/// <summary>
		/// Adds a plugin created by each of the given factories to the controller.
		/// </summary>
		public static ViewActivitiesController AddPlugins(this ViewActivitiesController controller, IDictionary<Type, Func<IControllerPlugin>> plugins)
		{
			foreach (var plugin in plugins.Values)
			{
				controller.AddPlugin(plugin());
			}

			return controller;
		}

		/// <summary>
		/// Gets the scheduler of the dispatcher of the view (the UI thread).
		/// </summary>
		public static IScheduler GetDispatcherScheduler(this Android.Views.View view)
			=> UIThread.Current;

		/// <summary>
		/// A short text which identifies the view in the logs.
		/// </summary>
		public static string GetDebugIdentifier(this Android.Views.View view)
			=> view == null ? "null" : "{0}#{1}".InvariantCultureFormat(view.GetType().Name, view.GetHashCode());

		/// <summary>
		/// Throws an <see cref="ArgumentNullException"/> if the value is null, else returns it.
		/// </summary>
		public static T NotNull<T>(this T value, string name)
			=> value.Validation().NotNull(name);

		/// <summary>
		/// The items, less the given one.
		/// </summary>
		public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T item)
			=> items.Except(new[] { item });

		/// <summary>
		/// The items, less the given one according to the comparer.
		/// </summary>
		public static IEnumerable<T> Except<T>(this IEnumerable<T> items, IEqualityComparer<T> comparer, T item)
			=> items.Except(new[] { item }, comparer);

		/// <summary>
		/// Does the action on each item as it is enumerated.
		/// </summary>
		public static IEnumerable<T> Do<T>(this IEnumerable<T> items, Action<T> action)
			=> items.Select(item =>
			{
				action(item);
				return item;
			});

		public static string JoinBy(this IEnumerable<string> items, string separator)
			=> string.Join(separator, items);

		/// <summary>
		/// Adds the items which the collection does not contain yet.
		/// </summary>
		public static void AddRangeDistinct<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				if (!collection.Contains(item))
				{
					collection.Add(item);
				}
			}
		}

		/// <summary>
		/// Removes all the items from the given index.
		/// </summary>
		public static void RemoveAllAt<T>(this List<T> items, int index)
			=> items.RemoveRange(index, items.Count - index);

		/// <summary>
		/// Replaces the items which match the predicate by the given one.
		/// </summary>
		public static void Replace<T>(this IList<T> items, Func<T, bool> predicate, T item)
		{
			for (var i = 0; i < items.Count; i++)
			{
				if (predicate(items[i]))
				{
					items[i] = item;
				}
			}
		}

		/// <summary>
		/// The first item which matches the predicate, else a new one which is added.
		/// </summary>
		public static T FindOrCreate<T>(this IList<T> items, Func<T, bool> predicate, Func<T> factory)
		{
			var item = items.FirstOrDefault(predicate);
			if (item == null)
			{
				item = factory();
				items.Add(item);
			}

			return item;
		}

		/// <summary>
		/// Removes the value of the key and returns it (default if there was none).
		/// </summary>
		public static TValue GetValueOrDefaultAndRemove<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key)
		{
			if (items.TryGetValue(key, out var value))
			{
				items.Remove(key);
				return value;
			}

			return default(TValue);
		}

		public static bool TryRemove<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, out TValue value)
			=> items.TryGetValue(key, out value) && items.Remove(key);

		/// <summary>
		/// Sets the given values in the dictionary.
		/// </summary>
		public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> items, IEnumerable<KeyValuePair<TKey, TValue>> values)
		{
			foreach (var value in values)
			{
				items[value.Key] = value.Value;
			}
		}

		public static IObservable<Unit> StartWithUnit(this IObservable<Unit> source, IScheduler scheduler)
			=> source.StartWith(scheduler, Unit.Default);

		/// <summary>
		/// Does the action on each value, only if the condition holds.
		/// </summary>
		public static IObservable<T> DoIf<T>(this IObservable<T> source, bool condition, Action<T> action)
			=> condition ? source.Do(action) : source;

		/// <summary>
		/// Runs the task of each value, cancelling the one of the previous value.
		/// </summary>
		public static IObservable<Unit> SelectManyDisposePrevious<TSource>(this IObservable<TSource> source, Func<TSource, CancellationToken, Task> selector, IScheduler scheduler = null)
			=> source
				.Select(value => Observable.FromAsync(ct => selector(value, ct), scheduler ?? Scheduler.Default))
				.Switch();

		/// <summary>
		/// Subscribes again to the source after the delay, each time it fails.
		/// </summary>
		public static IObservable<T> Retry<T>(this IObservable<T> source, TimeSpan delay, IScheduler scheduler)
			=> source.RetryWhen(errors => errors.SelectMany(_ => Observable.Timer(delay, scheduler)));

		/// <summary>
		/// Runs the function on the scheduler.
		/// </summary>
		public static Task Run(this IScheduler scheduler, Func<CancellationToken, Task> function, CancellationToken ct)
			=> scheduler.Run(async ct2 =>
			{
				await function(ct2);
				return Unit.Default;
			}, ct);

		/// <summary>
		/// Invokes the function, unless it is null (then gives the default result).
		/// </summary>
		public static Task<TResult> SafeInvoke<T, TResult>(this FuncAsync<T, TResult> func, CancellationToken ct, T value)
			=> func == null ? Task.FromResult(default(TResult)) : func(ct, value);

		/// <summary>
		/// Invokes the action, unless it is null.
		/// </summary>
		public static Task SafeInvoke(this ActionAsync action, CancellationToken ct)
			=> action == null ? Task.CompletedTask : action(ct);

		/// <summary>
		/// The function with its first argument set.
		/// </summary>
		public static FuncAsync<TResult> Curry<T, TResult>(this FuncAsync<T, TResult> func, T value)
			=> ct => func(ct, value);
	}
}
