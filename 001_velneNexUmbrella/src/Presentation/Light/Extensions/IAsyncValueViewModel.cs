/*
 * Contracts for a view model that publishes the states of an async value and for the builder that
 * sets it up. The untyped builder takes object-typed callbacks and cache settings. The typed
 * builder redeclares EmptyPredicate and OnRemoveValue for TResult with new, and adds the factory
 * of the source value and the mapping from TSource to TResult. Its ToSource returns the resulting
 * view model.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	/// <summary>
	/// A view model that shows the states of an async value.
	/// </summary>
	public interface IAsyncValueViewModel : IDisposable
	{
		string Name { get; }

		bool IsDisposed { get; }

		IObservable<AsyncValueState> FullState { get; }

		void ViewInitialized();
	}

	/// <summary>
	/// The out T makes the interface covariant, so a view model of a derived result type can be
	/// used as one of its base type.
	/// </summary>
	public interface IAsyncValueViewModel<out T> : IAsyncValueViewModel
	{
	}

	/// <summary>
	/// The settings of an async value view model, whatever its types.
	/// </summary>
	public interface IAsyncValueViewModelBuilder
	{
		string Name { get; set; }

		ICollection<IInitializationGate> InitGates { get; }

		bool GlobalExecutionNotification { get; set; }

		Func<object, bool> EmptyPredicate { set; }

		Action<object> OnRemoveValue { get; set; }

		CachePolicy RefreshCachePolicy { set; }

		TimeSpan? RefreshCacheTtl { set; }

		bool StartFromCache { set; }

		TimeSpan? CacheOnlyMaxAge { set; }

		IList<RefreshTriggerRegistration> RefreshTriggerFactories { get; }
	}

	public interface IAsyncValueViewModelBuilder<TSource, TResult> : IAsyncValueViewModelBuilder
		where TSource : class
	{
		Func<object, IAsyncValue<TSource>> AsyncValueFactory { get; set; }

		new Func<TResult, bool> EmptyPredicate { get; set; }

		Func<TSource, TResult> ToResult { get; set; }

		new Action<TResult> OnRemoveValue { get; set; }

		IAsyncValueViewModel<TResult> ToSource();
	}
}
