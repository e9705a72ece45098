/*
 * Fluent setters that configure an async value view-model builder and return the same builder, so
 * calls chain. Most of them set one builder property. OnRemoveAsObject adds removal handlers on
 * top of earlier ones, while ClearOnRemove drops them all. The generic TBuilder overloads keep the
 * caller's concrete builder type through the chain.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public static class AsyncValueViewModelBuilderExtensions
	{
		public static IAsyncValueViewModelBuilder<TSource, TResult> IsEmptySelector<TSource, TResult>(this IAsyncValueViewModelBuilder<TSource, TResult> builder, Func<TResult, bool> predicate)
			where TSource : class
		{
			builder.EmptyPredicate = predicate;
			return builder;
		}

		public static IAsyncValueViewModelBuilder IsEmptyFromNullResultOrEmptyEnumerable(this IAsyncValueViewModelBuilder builder)
		{
			// A null result counts as empty. A non-null result is empty only when it is an
			// enumerable with no items, so a non-enumerable object is never empty.
			builder.EmptyPredicate = x =>
			{
				if (x == null)
				{
					return true;
				}

				var enumerable = x as IEnumerable;
				return enumerable != null && !enumerable.Cast<object>().Any();
			};
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> Execute<TSource, TResult>(this IAsyncValueViewModelBuilder<TSource, TResult> builder, Func<CancellationToken, Task<TSource>> source)
			where TSource : class
		{
			// The factory ignores its argument, so every async value it creates wraps the same
			// source delegate, and it passes a default scheduler.
			builder.AsyncValueFactory = _ => AsyncValue.FromTask<TSource>(source, default(IScheduler));
			return builder;
		}

		public static TBuilder RefreshCachePolicy<TBuilder>(this TBuilder builder, CachePolicy policy, TimeSpan? ttl = null)
			where TBuilder : IAsyncValueViewModelBuilder
		{
			builder.RefreshCachePolicy = policy;
			builder.RefreshCacheTtl = ttl;
			return builder;
		}

		public static TBuilder NoCache<TBuilder>(this TBuilder builder)
			where TBuilder : IAsyncValueViewModelBuilder
		{
			builder.StartFromCache = false;
			return builder;
		}

		public static TBuilder CacheOnlyMaxAge<TBuilder>(this TBuilder builder, TimeSpan? maxAge)
			where TBuilder : IAsyncValueViewModelBuilder
		{
			builder.CacheOnlyMaxAge = maxAge;
			return builder;
		}

		public static TBuilder RefreshTrigger<TBuilder>(this TBuilder builder, Func<IObservable<Unit>> source, CachePolicy? policy = null, TimeSpan? ttl = null)
			where TBuilder : IAsyncValueViewModelBuilder
		{
			// Each call appends a registration, so several triggers can coexist. The argument
			// handed to the registration's factory is discarded here.
			builder.RefreshTriggerFactories.Add(new RefreshTriggerRegistration(_ => source(), policy, ttl));
			return builder;
		}

		public static TBuilder OnRemoveAsObject<TBuilder>(this TBuilder builder, Action<object> onRemoveValue)
			where TBuilder : IAsyncValueViewModelBuilder
		{
			// The new handler is composed with any existing one instead of replacing it: with
			// handlers A then B, removing r calls A(r) and then B(r).
			var previousOnRemoveValue = builder.OnRemoveValue;
			if (previousOnRemoveValue == null)
			{
				builder.OnRemoveValue = onRemoveValue;
			}
			else
			{
				builder.OnRemoveValue = r =>
				{
					previousOnRemoveValue(r);
					onRemoveValue(r);
				};
			}
			return builder;
		}

		public static TBuilder ClearOnRemove<TBuilder>(this TBuilder builder)
			where TBuilder : IAsyncValueViewModelBuilder
		{
			// Drops every handler registered so far, including those added by
			// DisposeValueOnRemoveAsObject or earlier OnRemoveAsObject calls.
			builder.OnRemoveValue = null;
			return builder;
		}

		public static IAsyncValueViewModelBuilder DisposeValueOnRemoveAsObject(this IAsyncValueViewModelBuilder builder)
		{
			// A disposable value is disposed by itself and its items are not walked. Otherwise,
			// for an enumerable, each item that is IDisposable is disposed and the other items are
			// skipped. Any earlier removal handler runs first.
			return builder.OnRemoveAsObject(r =>
			{
				var disposable = r as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
					return;
				}

				var enumerable = r as IEnumerable;
				if (enumerable != null)
				{
					enumerable.OfType<IDisposable>().ForEach(d => d.Dispose());
				}
			});
		}
	}
}
