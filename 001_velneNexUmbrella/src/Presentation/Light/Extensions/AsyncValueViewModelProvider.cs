/*
 * Creates async value view models (AVVMs) for one owning view model. Create fills a Builder with
 * the static defaults and the provider's schedulers, then applies the optional DefaultBuilder and
 * then the caller's factory, and builds through ToSource. Each result is registered for disposal
 * with the provider. Results whose builder keeps GlobalExecutionNotification are pushed to a
 * subject that is completed through the owner's Subscriptions. Static settings are shared by every
 * provider, and AppendBuilder hooks run in each new provider's constructor. Builder.ToSource
 * merges refresh trigger registrations into one observable, buffered either by the view's load
 * state or by the initialization gate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using velneNex.Umbrella.Builder;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public class AsyncValueViewModelProvider : IViewModelExtension, IDisposable
	{
		#region Static configuration
		/// <summary>
		/// Chain of hooks run on each new provider, starting as the identity.
		/// </summary>
		private static Func<AsyncValueViewModelProvider, AsyncValueViewModelProvider> _providerBuilder;
		private static RefreshTriggerBufferingMode _refreshTriggerBufferingMode;

		static AsyncValueViewModelProvider()
		{
			_providerBuilder = p => p;
			// These defaults are read by Create each time it makes a builder, so changing them
			// affects only builders created afterwards.
			DefaultStartFromCache = true;
			DefaultAutoFetch = TimeSpan.FromMilliseconds(175);
			DefaultAutoRefresh = TimeSpan.FromSeconds(1);
			DefaultCacheOnlyMaxAge = TimeSpan.FromDays(7);
			// When true, creating on the dispatcher only logs a warning under a debugger. When
			// false, it throws.
			AllowUIThreadCreation = true;
		}

		public static TimeSpan? DefaultAutoFetch
		{
			get;
			set;
		}

		public static TimeSpan? DefaultAutoRefresh
		{
			get;
			set;
		}

		public static TimeSpan? DefaultCacheOnlyMaxAge
		{
			get;
			set;
		}

		public static bool DefaultStartFromCache
		{
			get;
			set;
		}

		public static RefreshTriggerBufferingMode RefreshTriggerBufferingMode
		{
			get { return _refreshTriggerBufferingMode; }
		}

		public static bool AllowUIThreadCreation
		{
			get;
			set;
		}

		/// <summary>
		/// Wraps the current chain so that the new hook runs on its output: after AppendBuilder(a)
		/// and then AppendBuilder(b), a provider p goes through b(a(p)).
		/// </summary>
		public static void AppendBuilder(Func<AsyncValueViewModelProvider, AsyncValueViewModelProvider> build)
		{
			var previousBuilder = _providerBuilder;
			_providerBuilder = provider => build(previousBuilder(provider));
		}
		#endregion

		#region Fields
		private IInitializationGate _gate;
		/// <summary>
		/// Receives each created view model whose builder keeps GlobalExecutionNotification.
		/// </summary>
		private Subject<IAsyncValueViewModel> _registeredViewModels = new Subject<IAsyncValueViewModel>();
		private readonly SynchronizedDictionary<string, IAsyncValueViewModel> _cache = new SynchronizedDictionary<string, IAsyncValueViewModel>();
		/// <summary>
		/// Every view model built by Create is added here, so disposing the provider disposes them
		/// all.
		/// </summary>
		private readonly CompositeDisposable _disposables = new CompositeDisposable(4);
		#endregion

		#region Constructor
		public AsyncValueViewModelProvider(ViewModelBase owner)
		{
			this.Owner = owner;
			owner.Subscriptions.Add(Actions.ToDisposable(() => this._registeredViewModels.OnCompleted()));
			// The hooks run after Owner is set, so they can read it.
			_providerBuilder(this);
		}
		#endregion

		#region Public properties
		public ISchedulers DefaultSchedulers
		{
			get;
			set;
		}

		public ViewModelBase Owner
		{
			get;
			private set;
		}

		public IInitializationGate Gate
		{
			get { return this._gate; }
		}

		/// <summary>
		/// Optional step applied to each builder before the caller's factory, so the factory can
		/// override what it sets. Its result is cast back to the generic builder type, so it must
		/// return a builder of that type.
		/// </summary>
		public Func<IAsyncValueViewModelBuilder, IAsyncValueViewModelBuilder> DefaultBuilder
		{
			get;
			set;
		}
		#endregion

		#region Creation
		public IAsyncValueViewModel<T> Create<T>(string name, Func<IAsyncValueViewModelBuilder<T, T>, IAsyncValueViewModelBuilder<T, T>> vmFactory)
			where T : class
		{
			// Source and result types match, so ToResult is the identity. It is set after the
			// caller's factory, replacing any ToResult set there.
			return this.Create<T, T>(name, bld =>
			{
				var builder = vmFactory(bld);
				builder.ToResult = x => x;
				return builder;
			});
		}

		private IAsyncValueViewModel<TResult> Create<TSource, TResult>(string name, Func<IAsyncValueViewModelBuilder<TSource, TResult>, IAsyncValueViewModelBuilder<TSource, TResult>> vmFactory)
			where TSource : class
		{
			// Throws before anything is built when creation on the dispatcher is disallowed.
			this.ValidateDispatcherCreation(name);

			// Order matters: the static defaults come first, then DefaultBuilder, then the
			// caller's factory, and Name last, so a name assigned inside the factories is
			// replaced.
			IAsyncValueViewModelBuilder<TSource, TResult> builder = new Builder<TSource, TResult>
			{
				Schedulers = this.DefaultSchedulers,
				AutoFetchDelay = DefaultAutoFetch,
				AutoRefreshDelay = DefaultAutoRefresh,
				StartFromCache = DefaultStartFromCache,
				CacheOnlyMaxAge = DefaultCacheOnlyMaxAge,
				Owner = this.Owner
			};

			if (this.DefaultBuilder != null)
			{
				builder = (IAsyncValueViewModelBuilder<TSource, TResult>)this.DefaultBuilder(builder);
			}

			builder = vmFactory(builder);
			builder.Name = name;

			if (this.Gate != null)
			{
				builder.InitGates.Add(this.Gate);
			}

			// ToSource throws if ToResult is missing or WaitForViewLoaded was set to null.
			var viewModel = builder.ToSource().DisposeWith(this._disposables);

			if (builder.GlobalExecutionNotification)
			{
				this._registeredViewModels.OnNext(viewModel);
			}

			return viewModel;
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			this._disposables.Dispose();
			this._cache.Clear();
		}
		#endregion

		#region Validation
		private void ValidateDispatcherCreation(string name)
		{
			this.CanCreateAVVM(name);

			// The warning is logged only when creation on the dispatcher is allowed and a debugger
			// is attached.
			if (AllowUIThreadCreation && Debugger.IsAttached && DesignTimeHelper.HasDispatcherAccess)
			{
				this.Owner.Log().WarnFormat("The AVVM is created on the Dispatcher for the {0} ViewModel. Use dynamic properties declared in the builder of the view model.", this.Owner.GetType().FullName);
			}

			if (!AllowUIThreadCreation && DesignTimeHelper.HasDispatcherAccess)
			{
				throw new UnauthorizedAccessException("The AVVM extension should not be called on the Dispatcher for {0}. Use dynamic properties declared in the builder of the view model.".InvariantCultureFormat(this.Owner.GetType().FullName));
			}
		}

		private void CanCreateAVVM(string name)
		{
			// The message names both the AVVM and the owner type.
			if (!AllowUIThreadCreation && DesignTimeHelper.HasDispatcherAccess)
			{
				throw new UnauthorizedAccessException("The AVVM {0} should not be called on the Dispatcher for {1}. Use dynamic properties declared in the builder of the view model.".InvariantCultureFormat(name, this.Owner.GetType().FullName));
			}
		}
		#endregion

		/// <summary>
		/// Mutable configuration gathered by Create and the fluent extensions, turned into one
		/// AsyncValueViewModel by ToSource.
		/// </summary>
		internal class Builder<TSource, TResult> : IAsyncValueViewModelBuilder<TSource, TResult>, IAsyncValueViewModelBuilder, IBuilder
			where TSource : class
		{
			#region Fields
			private IAsyncValueViewModel _dependency;
			private Func<TSource> _startingDataSelector;
			private bool _startingDataIsFinal;
			private CachePolicy? _fetchCommandCachePolicy;
			private TimeSpan? _fetchCommandCacheTtl;
			private BuilderContext _context = new BuilderContext();
			#endregion

			#region Constructor
			public Builder()
			{
				this.InitGates = new List<IInitializationGate>();
				this.RefreshTriggerFactories = new List<RefreshTriggerRegistration>(2);
				this.RefreshCachePolicy = CachePolicy.NoCache;
				this.ShowErrorWhenValuePresent = false;
				this.GlobalExecutionNotification = true;
				// WaitForViewLoaded starts true, so the null check in ToSource only fails if a
				// factory sets it to null.
				this.WaitForViewLoaded = true;
			}
			#endregion

			#region Properties
			public IAsyncValueViewModel Dependency
			{
				get { return this._dependency; }
			}

			public ISchedulers Schedulers
			{
				get;
				set;
			}

			public Func<object, IAsyncValue<TSource>> AsyncValueFactory
			{
				get;
				set;
			}

			public Func<TResult, bool> EmptyPredicate
			{
				get;
				set;
			}

			Func<object, bool> IAsyncValueViewModelBuilder.EmptyPredicate
			{
				set
				{
					// Wraps the untyped predicate so TResult results are passed to it as object.
					// The interface exposes no getter.
					this.EmptyPredicate = result => value(result);
				}
			}

			public Func<TSource> StartingDataSelector
			{
				get { return this._startingDataSelector; }
			}

			public bool StartingDataIsFinal
			{
				get { return this._startingDataIsFinal; }
			}

			public TimeSpan? AutoFetchDelay
			{
				get;
				set;
			}

			public Func<TSource, TResult> ToResult
			{
				get;
				set;
			}

			public bool StartFromCache
			{
				get;
				set;
			}

			public TimeSpan? CacheOnlyMaxAge
			{
				get;
				set;
			}

			public TimeSpan? AutoRefreshDelay
			{
				get;
				set;
			}

			public CachePolicy? FetchCommandCachePolicy
			{
				get { return this._fetchCommandCachePolicy; }
			}

			public TimeSpan? FetchCommandCacheTtl
			{
				get { return this._fetchCommandCacheTtl; }
			}

			public CachePolicy RefreshCachePolicy
			{
				get;
				set;
			}

			public TimeSpan? RefreshCacheTtl
			{
				get;
				set;
			}

			public bool ShowErrorWhenValuePresent
			{
				get;
				set;
			}

			public bool? WaitForViewLoaded
			{
				get;
				set;
			}

			public IList<RefreshTriggerRegistration> RefreshTriggerFactories
			{
				get;
				private set;
			}

			public ICollection<IInitializationGate> InitGates
			{
				get;
				private set;
			}

			public Action<TResult> OnRemoveValue
			{
				get;
				set;
			}

			Action<object> IAsyncValueViewModelBuilder.OnRemoveValue
			{
				get
				{
					// The wrapper casts its object argument back to TResult, so passing a value of
					// another type throws InvalidCastException.
					return this.OnRemoveValue.SelectOrDefault(generic => new Action<object>(obj => generic((TResult)obj)));
				}
				set
				{
					// Setting null clears the typed handler. Otherwise each TResult is passed to
					// the object handler. OnRemoveAsObject composes handlers through this
					// property.
					this.OnRemoveValue = value == null
						? null
						: Actions.Create<TResult>(result => value(result));
				}
			}

			public string Name
			{
				get;
				set;
			}

			public ViewModelBase Owner
			{
				get;
				set;
			}

			public bool GlobalExecutionNotification
			{
				get;
				set;
			}
			#endregion

			#region Build
			public IAsyncValueViewModel<TResult> ToSource()
			{
				if (this.ToResult == null)
				{
					throw new InvalidOperationException("ToResult is not set on builder");
				}

				if (!this.WaitForViewLoaded.HasValue)
				{
					throw new InvalidOperationException("WaitForViewLoaded directive must be specified. If the application was relying on Gate(null), set WaitForViewLoaded to false.");
				}

				// All init gates are combined into one gate. The view model uses it, and in gated
				// mode it also buffers refresh triggers.
				var gate = CompositeInitializationGate.Build(this.InitGates.ToArray());
				IObservable<RefreshTriggerRegistration> refreshTriggers = null;
				// Declared before the trigger pipeline so the deferred factories capture this
				// variable. They read it only on subscription, after it is assigned below.
				AsyncValueViewModel<TSource, TResult> avvm = null;

				if (this.RefreshTriggerFactories.Any())
				{
					// Each registration's observable is created only on subscription, and each
					// emission is replaced by its registration, which carries its policy and ttl.
					// The observables are merged on the thread pool, and Publish/RefCount shares
					// one subscription among the branches below.
					var refreshTriggerSource = Observable
						.Defer(() => this.RefreshTriggerFactories
							.Select(registration => registration.Factory(avvm).Select(result => registration))
							.Merge(this.Schedulers.ThreadPool))
						.Publish()
						.RefCount();

					// The trigger pipeline is rebuilt for each view emitted by the owner's View.
					refreshTriggers = this.Owner.View
						.ToObservableWithCurrentSynchronizationContext()
						.SelectMany(view =>
						{
							if (AsyncValueViewModelProvider.RefreshTriggerBufferingMode == RefreshTriggerBufferingMode.ViewLoaded)
							{
								var loaded = view.Loaded;
								var unloaded = view.Unloaded;

								// canRefresh is false until the first Loaded and then follows
								// Loaded and Unloaded, and its latest value is shared among
								// subscribers.
								var canRefresh = loaded.Select(_ => true)
									.Merge(unloaded.Select(_ => false), this.Schedulers.ThreadPool)
									.StartWith(this.Schedulers.ThreadPool, false)
									.ReplayOneRefCount(this.Schedulers.ThreadPool);

								// While unloaded, triggers are buffered, and on the next load only
								// the last one is emitted: three triggers while unloaded yield one
								// refresh. While loaded, triggers pass straight through until the
								// next unload.
								return refreshTriggerSource
									.Buffer(canRefresh.WhereFalse(), o => canRefresh.WhereTrue())
									.Where(sources => sources.Count != 0)
									.Select(sources => sources.LastOrDefault())
									.Merge(canRefresh.WhereTrue().SelectMany(isLoaded => refreshTriggerSource.TakeUntil(canRefresh.WhereFalse())));
							}

							// In the other mode, triggers are held while the combined gate reports
							// Closed.
							var isGateClosed = gate.ToObservable().Select(gateStatus => gateStatus == GateStatus.Closed);

							return refreshTriggerSource.GatedBuffer(isGateClosed);
						});
				}

				// refreshTriggers stays null when no trigger was registered.
				avvm = new AsyncValueViewModel<TSource, TResult>(
					this.Name,
					this.AsyncValueFactory,
					this.Dependency,
					this.EmptyPredicate,
					this.Schedulers,
					this.StartingDataSelector,
					this.StartingDataIsFinal,
					this.AutoFetchDelay,
					this.ToResult,
					gate,
					this.StartFromCache,
					this.ShowErrorWhenValuePresent,
					this.CacheOnlyMaxAge,
					this.AutoRefreshDelay,
					this.FetchCommandCachePolicy,
					this.FetchCommandCacheTtl,
					this.RefreshCachePolicy,
					this.RefreshCacheTtl,
					this.OnRemoveValue,
					this.WaitForViewLoaded.Value,
					refreshTriggers);

				this._context.BuildDependencies();

				return avvm;
			}

			public void Build()
			{
				// The IBuilder entry point always throws, so callers must use ToSource.
				throw new NotSupportedException("Use ToSource instead. (Legacy behavior)");
			}
			#endregion
		}
	}
}
