using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Threading;

namespace velneNex.Umbrella.Extensions
{
	/// <summary>
	/// General helpers used by the activities, their view models and messaging.
	/// </summary>
	public static class ActivitiesHelperExtensions
	{
		/// <summary>
		/// Runs the action on the instance, then returns the instance.
		/// </summary>
		public static T Apply<T>(this T instance, Action<T> action)
		{
			action(instance);
			return instance;
		}

		/// <summary>
		/// Gets the value of the key, or adds the one the factory creates for that key, in one locked write.
		/// </summary>
		public static TValue GetOrAdd<TKey, TValue>(this ISynchronizable<IDictionary<TKey, TValue>> store, TKey key, Func<TKey, TValue> factory)
		{
			return store.Lock.Write(items =>
			{
				if (!items.TryGetValue(key, out var value))
				{
					value = factory(key);
					items.Add(key, value);
				}
				return value;
			});
		}

		/// <summary>
		/// The value without the prefix when it starts with it, else the value.
		/// </summary>
		public static string TrimStart(this string value, string prefix, StringComparison comparison)
		{
			return value.StartsWith(prefix, comparison)
				? value.Substring(prefix.Length)
				: value;
		}

		/// <summary>
		/// True when all the values are true (or there is none).
		/// </summary>
		public static bool AllTrue(this IEnumerable<bool> values)
		{
			return values.All(value => value);
		}

		/// <summary>
		/// True when one of the values is true; the default value when there is none.
		/// </summary>
		public static bool AnyTrueOrDefault(this IEnumerable<bool> values, bool defaultValue = false)
		{
			return values.DefaultIfEmpty(defaultValue).Any(value => value);
		}

		/// <summary>
		/// The greatest value, or the default value when there is none.
		/// </summary>
		public static T MaxOrDefault<T>(this IEnumerable<T> values, T defaultValue = default(T))
		{
			return values.DefaultIfEmpty(defaultValue).Max();
		}

		/// <summary>
		/// The action which gives the value as last parameter of the original one.
		/// </summary>
		public static ActionAsync<T1> CurryLast<T1, T2>(this ActionAsync<T1, T2> action, T2 value)
		{
			return (ct, t1) => action(ct, t1, value);
		}

		/// <summary>
		/// The function which keeps the result of its first call.
		/// </summary>
		public static Func<T> AsMemoized<T>(this Func<T> func)
		{
			return Funcs.CreateMemoized(func);
		}

		/// <summary>
		/// The function which keeps the result of its first call for each parameter (calls are locked).
		/// </summary>
		public static Func<T, TResult> AsLockedMemoized<T, TResult>(this Func<T, TResult> func)
		{
			var results = new Dictionary<T, TResult>();

			return value =>
			{
				lock (results)
				{
					if (!results.TryGetValue(value, out var result))
					{
						result = func(value);
						results.Add(value, result);
					}
					return result;
				}
			};
		}

		/// <summary>
		/// Locks the invocations of the function: with <see cref="InvocationLockingMode.Serial"/> they run one after
		/// the other; with <see cref="InvocationLockingMode.Share"/> a call made while another one runs gets the
		/// result of the running one (which runs with the cancellation token of the call that started it).
		/// </summary>
		/// <returns>The locked function, null if func is null.</returns>
		public static FuncAsync<T1, TResult> LockInvocation<T1, TResult>(this FuncAsync<T1, TResult> func, InvocationLockingMode mode)
		{
			if (func == null)
			{
				return null;
			}

			if (mode == InvocationLockingMode.Serial)
			{
				var gate = new Threading.AsyncLock();

				return async (ct, t1) =>
				{
					using (await gate.LockAsync(ct))
					{
						return await func(ct, t1);
					}
				};
			}

			var sharedGate = new object();
			var running = default(Task<TResult>);

			return (ct, t1) =>
			{
				lock (sharedGate)
				{
					if (running == null || running.IsCompleted)
					{
						running = func(ct, t1);
					}
					return running;
				}
			};
		}

		/// <summary>
		/// The values of the source while they match the predicate, and the first value which does not match, then completes.
		/// </summary>
		public static IObservable<T> TakeWhileWithLast<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Observable.Create<T>(observer => source.Subscribe(
				value =>
				{
					observer.OnNext(value);
					if (!predicate(value))
					{
						observer.OnCompleted();
					}
				},
				observer.OnError,
				observer.OnCompleted
			));
		}

		/// <summary>
		/// On error, logs the message of the error and continues with the fallback value (given on the scheduler).
		/// </summary>
		public static IObservable<T> CatchAndLog<T>(this IObservable<T> source, Func<Exception, string> message, Func<T> fallback, IScheduler scheduler)
		{
			return source.Catch((Exception error) =>
			{
				source.Log().Error(message(error), error);
				return Observable.Return(fallback(), scheduler);
			});
		}

		/// <summary>
		/// Logs each notification of the source at Info level, with the prefix.
		/// </summary>
		public static IObservable<T> LogInfo<T>(this IObservable<T> source, ILog log, string prefix)
		{
			return source.Do(
				value => { if (log.IsInfoEnabled) { log.Info($"{prefix}: {value}"); } },
				error => { if (log.IsInfoEnabled) { log.Info($"{prefix} failed", error); } },
				() => { if (log.IsInfoEnabled) { log.Info($"{prefix} completed"); } }
			);
		}
	}
}
