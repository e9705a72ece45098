/*
 * Adapts objects to observable and observer interfaces of a requested element type by reflection
 * when a plain cast fails. Both methods scan the object's interfaces for a generic IObservable or
 * IObserver whose element type is compatible, wrap the requested side in a CoercingObserver built
 * for that pair of types, and return null when the object is null or nothing matches.
 * CoercingObserver forwards every call, casting each value through object or turning it into Unit.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;

namespace velneNex.Umbrella.Extensions
{
	/// <summary>
	/// Static helpers targeted at simplifying creation of observables
	/// </summary>
	public static class ObservableHelper
	{
		/// <summary>
		/// Try to get an observable view of given object based on existing adapter.
		/// </summary>
		/// <remarks>
		/// This is useful to be able to coerse adapted types, like a WinRT IAsyncInfo into an observable view.
		/// </remarks>
		public static IObservable<T> Coerse<T>(object source)
		{
			// Simple case, it is already an observable
			var observable = source as IObservable<T>;
			if (observable != null)
			{
				return observable;
			}

			// The query below is lazy; FirstOrDefault runs it only until the first matching
			// interface, in the order GetAllInterfaces yields them.
			if (source != null)
			{
				// Go look for implementation of IObservable<U>, where T is assignable from U
				var typesImplementingObservable = from i in source.GetType().GetAllInterfaces()
												  where i.GetTypeInfo().IsGenericType && i.GetGenericTypeDefinition() == typeof(IObservable<>)
												  let observableType = i
												  let elementType = observableType.GetGenericArguments()[0]
												  where typeof(T).IsAssignableFrom(elementType)
												  select new { ObservableType = observableType, ElementType = elementType };
				
				// Create a new observable that coerse the value and subscribe to the adapted observable
				return (from x in typesImplementingObservable
						let coercingObserver = typeof(CoercingObserver<,>).MakeGenericType(x.ElementType, typeof(T))
						let subscribeMethod = x.ObservableType.GetMethod("Subscribe")
						select Observable.Create<T>(observer =>
						{
							// Each subscriber gets its own CoercingObserver from the element type
							// to T, which is handed to the interface's Subscribe by reflection.
							// Example: a source implementing IObservable<string>, asked as T =
							// object, gets a CoercingObserver<string, object> around the
							// subscriber.
							var coersedObserver = Activator.CreateInstance(coercingObserver, observer);
							return (IDisposable)subscribeMethod.Invoke(source, new object[] { coersedObserver });
						})).FirstOrDefault();
			}

			return null;
		}

		/// <summary>
		/// Gets an observer of a specific type of element from any object, it anty adapter is available.
		/// </summary>
		/// <typeparam name="TSource">Type of elements expected by the observer.</typeparam>
		/// <param name="target">Object that should be an observer of <typeparamref name="TSource"/> or coersable to it.</param>
		public static IObserver<TSource> CoerceObserver<TSource>(object target)
		{
			// Simple case, already an observer
			var observer = target as IObserver<TSource>;
			if (observer != null)
			{
				return observer;
			}

			// The direction is reversed here: the target's element type must accept TSource.
			// Example: an IObserver<object>, asked for TSource = string, is wrapped in
			// CoercingObserver<string, object>.
			if (target != null)
			{
				// Go look for implementation of IObserver<U>, where U is assignable from T
				var typesImplementingObserver = from i in target.GetType().GetAllInterfaces()
												where i.GetTypeInfo().IsGenericType && i.GetGenericTypeDefinition() == typeof(IObserver<>)
												let observerType = i
												let elementType = observerType.GetGenericArguments()[0]
												where elementType.IsAssignableFrom(typeof(TSource))
												select elementType;

				// Create a new observer that coerses the values and push them to the adapted observer
				return (from elementType in typesImplementingObserver
						let coercingObserver = typeof(CoercingObserver<,>).MakeGenericType(typeof(TSource), elementType)
						select (IObserver<TSource>)Activator.CreateInstance(coercingObserver, target)
					).FirstOrDefault();
			}

			return null;
		}

		internal class CoercingObserver<TSource, TTarget> : IObserver<TSource>
		{
			private readonly IObserver<TTarget> _target;
			public CoercingObserver(IObserver<TTarget> target)
			{
				_target = target;
			}

			public void OnCompleted()
			{
				_target.OnCompleted();
			}

			public void OnError(Exception error)
			{
				_target.OnError(error);
			}

			public void OnNext(TSource value)
			{
				// When the target expects Unit, every value becomes Unit.Default whatever it was;
				// otherwise the value goes through Convert.
				if (typeof(TTarget) == typeof(Unit))
				{
					_target.OnNext((TTarget)(object)Unit.Default);
				}
				else
				{
					_target.OnNext(Convert(value));
				}
			}

			protected virtual TTarget Convert(TSource value)
			{
				// Casting through object lets the compiler accept a cast between unrelated type
				// parameters; at run time it is a reference cast or unboxing, which throws
				// InvalidCastException when the types do not match.
				return (TTarget)(object)value;
			}
		}
	}
}
