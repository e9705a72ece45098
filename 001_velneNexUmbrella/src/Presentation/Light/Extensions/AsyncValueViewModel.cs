/*
 * Wraps an asynchronous source of TSource values in a bindable view model that publishes a stream
 * of AsyncValueState records, each holding a data state, a value context and an error.
 * ViewInitialized moves the state from NotInitialized to Initialized, loads optional starting
 * data, subscribes any refresh trigger, and, when an auto-fetch delay is set, calls InvokeFetch
 * once the init gate is open. InvokeFetch schedules InitFetch on the thread-pool scheduler, which
 * shows starting data, reads the cache only, or runs a generic fetch. A cache-only read schedules
 * a further fetch with the refresh policy when it ends. Every state change goes through SetState,
 * which hands replaced values to the removal callback and pushes the new state to subscribers.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Diagnostics.Eventing;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Web.Query.Cache;
using Windows.UI.Xaml.Data;
using System.ComponentModel;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	/// <summary>    
	/// AsyncValue ViewModel
	/// </summary>
	[DebuggerDisplay("State='{CurrentState}', LastValue='{_value.PeekLastValue()}', Instance=#{InstanceNo}",
		Name = "{Name,nq}")]
	[DebuggerTypeProxy(typeof (AsyncValueViewModelDebuggerProxy))]
	[Windows.UI.Xaml.Data.Bindable]
	public sealed class AsyncValueViewModel<TSource, TResult>
		: IAsyncValueViewModel<TResult>
		where TSource : class
	{
		public static class TraceProvider
		{
			public static readonly Guid Id = Guid.Parse("{057B5119-5434-4FCB-BEA5-AF5B8672DC71}");
		}

		private static readonly IEventProvider _trace = Tracing.Get(TraceProvider.Id);
		private static readonly ILog _log = LogManager.GetLogger(typeof(AsyncValueViewModel<TSource, TResult>));
		/// <summary>
		/// Static per closed generic type, so each TSource/TResult pair numbers its instances from
		/// 1.
		/// </summary>
		private static long _nextInstanceNo = 1;

		private readonly string _name;
		/// <summary>
		/// Built in the constructor around the caller's factory; each call yields a fresh source
		/// wrapped with performance counters.
		/// </summary>
		private readonly Func<IAsyncValue<TSource>> _asyncValueFactory;
		private readonly IScheduler _fetchScheduler;
		private readonly Func<TResult, bool> _isEmptyPredicate;
		private readonly ISchedulers _schedulers;
		private readonly Func<TSource> _startingDataSelector;
		/// <summary>
		/// When true, starting data is shown as ValuePresent and FetchStartingData schedules no
		/// follow-up fetch.
		/// </summary>
		private readonly bool _startingDataIsFinal;
		/// <summary>
		/// Null means ViewInitialized starts no fetch, so fetches come only from the refresh
		/// trigger.
		/// </summary>
		private readonly TimeSpan? _autoFetchDelayOnInitialized;
		private readonly TimeSpan? _autoRefreshDelay;
		private readonly Func<TSource, TResult> _toResult;
		private readonly IInitializationGate _initGate;
		private readonly CachePolicy _fetchCommandCachePolicy;
		private readonly CachePolicy _refreshCachePolicy;
		private readonly TimeSpan? _refreshCacheTtl;
		private readonly Action<TResult> _onRemoveValue;

		/// <summary>
		/// Replays the latest state to new subscribers and delivers notifications on the
		/// thread-pool scheduler.
		/// </summary>
		private readonly ReplayOneSubject<AsyncValueState> _state;
		/// <summary>
		/// Assigning a new subscription disposes the previous one, so at most one source
		/// subscription is live.
		/// </summary>
		private readonly SerialDisposable _currentSubscription = new SerialDisposable();
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		private readonly ISubject<Exception> _error = new Subject<Exception>();
		/// <summary>
		/// Non-null while starting data has not been replaced by a fetched value; InitFetch and
		/// InvokeFetch branch on it.
		/// </summary>
		private TSource _startingData;
		/// <summary>
		/// Set once a non-empty value arrives; it decides between Waiting and Refreshing, and
		/// whether an error may hide the value.
		/// </summary>
		private bool _gotFirstValue;
		private readonly TimeSpan? _cacheOnlyMaxAge;
		private readonly bool _startFromCache;
		private readonly bool _showErrorWhenValuePresent;
		private bool _isRefreshTriggerSubscribed = false;
		private bool _disposed;

		public readonly long InstanceNo;

		/// <summary>
		/// Latest state, read synchronously by CurrentFullState; SetState replaces it before
		/// publishing.
		/// </summary>
		private AsyncValueState _privateState;
		private IObservable<RefreshTriggerRegistration> _refreshTrigger;
		/// <summary>
		/// Restarted by each InitFetch call to measure the gap to the next one.
		/// </summary>
		private Stopwatch _lastFetchWatch;

		public event EventHandler<FetchingEventArgs> Fetching;

		public AsyncValueState CurrentFullState
		{
			get { return _privateState; }
		}

		public AsyncValueDataState CurrentState
		{
			get { return _privateState.State; }
		}

		public IObservable<AsyncValueState> FullState
		{
			get { return _state; }
		}

		public bool IsDisposed
		{
			get { return _disposed; }
		}

		/// <summary>
		/// Manual refresh (no auto-fetch delay) combined with a dependency throws
		/// NotSupportedException. Without an init gate, or when waitForViewLoaded is false, the
		/// instance initializes itself at once.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "waitForViewLoaded")]
		internal AsyncValueViewModel(
			string name,
			Func<object, IAsyncValue<TSource>> asyncValueFactory,
			IAsyncValueViewModel dependency = null,
			Func<TResult, bool> isEmptyPredicate = null,
			ISchedulers schedulers = null,
			Func<TSource> startingDataSelector = null,
			bool startingDataIsFinal = false,
			TimeSpan? autoFetchDelayOnInitialized = null,
			Func<TSource, TResult> toResult = null,
			IInitializationGate initGate = null,
			bool startFromCache = false,
			bool showErrorWhenValuePresent = false,
			TimeSpan? cacheOnlyMaxAge = null,
			TimeSpan? autoRefreshDelay = null,
			CachePolicy? fetchCommandCachePolicy = null,
			TimeSpan? fetchCommandCacheTtl = null,
			CachePolicy refreshCachePolicy = CachePolicy.Default,
			TimeSpan? refreshCacheTtl = null,
			Action<TResult> onRemoveValue = null,
			bool waitForViewLoaded = false,
			IObservable<RefreshTriggerRegistration> refreshTrigger = null)
		{
			InstanceNo = _nextInstanceNo++;

			if (asyncValueFactory == null)
				throw new ArgumentNullException("asyncValueFactory");

			if (autoFetchDelayOnInitialized == null && dependency != null)
				throw new NotSupportedException("Manual Refresh mode with a dependency is not supported by AVVM (yet).");

			_name = name ?? "Unnamed";
			_fetchScheduler = schedulers.ThreadPool;
			_isEmptyPredicate = isEmptyPredicate;
			_schedulers = schedulers;
			_startingDataSelector = startingDataSelector;
			_startingDataIsFinal = startingDataIsFinal;
			_autoFetchDelayOnInitialized = autoFetchDelayOnInitialized;
			_toResult = toResult;
			_initGate = initGate;
			_cacheOnlyMaxAge = cacheOnlyMaxAge;
			_autoRefreshDelay = autoRefreshDelay;
			_startFromCache = startFromCache;

			// Without an explicit fetch-command policy, the refresh policy is used for it as well.
			_fetchCommandCachePolicy = fetchCommandCachePolicy ?? refreshCachePolicy;
			_refreshCachePolicy = refreshCachePolicy;
			_refreshCacheTtl = refreshCacheTtl;
			_onRemoveValue = onRemoveValue;
			_showErrorWhenValuePresent = showErrorWhenValuePresent;

			_refreshTrigger = refreshTrigger;

			// The caller's factory is called with null; each produced source increments the
			// AVVM.Fetching counter on subscribe and decrements it when the sequence ends or is
			// disposed.
			_asyncValueFactory = () => asyncValueFactory(null)
				.DoOnSubscribe(() => Performance.Increment("AVVM.Fetching"))
				.Finally(() => Performance.Decrement("AVVM.Fetching"))
				.AsAsyncValue();

			_state = new ReplayOneSubject<AsyncValueState>(schedulers.ThreadPool);
			_state.DisposeWith(_disposables);
            _privateState = new AsyncValueState(AsyncValueDataState.NotInitialized, null, null);

			if (initGate == null || !waitForViewLoaded)
				ViewInitialized();
		}

		/// <summary>
		/// Routes a fetch: starting data takes precedence, then a CacheOnly policy, and otherwise a
		/// generic fetch with the given policy and TTL.
		/// </summary>
		private void InitFetch(CachePolicy cachePolicy, TimeSpan? cacheTtl)
		{
			// Logs an error when two fetches start less than 100 ms apart, for example when a
			// trigger replays its last value right after subscription.
			if (_lastFetchWatch != null && this.Log().IsErrorEnabled)
			{
				var timeElapsedSinceLastFetchMs = _lastFetchWatch.ElapsedMilliseconds;
				if (_lastFetchWatch.ElapsedMilliseconds < 100)
				{
					this.Log().ErrorFormat("AVVM.{0} Fetch was invoked too fast ({1:0.00ms}). A refresh trigger probably " +
					"has a ReplaySubject as its source, you may want to add a Skip(1)", Name, timeElapsedSinceLastFetchMs);
				}

			}
			_lastFetchWatch = Stopwatch.StartNew();

			// With a debugger attached, running on the UI dispatcher throws, because fetches are
			// meant to run on the thread-pool scheduler.
			if (DesignTimeHelper.HasDispatcherAccess && Debugger.IsAttached)
				throw new Exception("AVVM InitFetch should not run on the dispatcher");

			if (_disposables.IsDisposed)
				return;

			// Ends the previous source subscription before a new fetch starts.
			_currentSubscription.Disposable = null;

			if (_startingData != null)
			{
				FetchStartingData(cachePolicy, cacheTtl);
			}
			else if (cachePolicy == CachePolicy.CacheOnly)
			{
				FetchCacheOnly();
			}
			else
			{
				FetchGeneric(cachePolicy, cacheTtl);
			}
		}

		private void FetchCacheOnly()
		{
			if (_log.IsDebugEnabled)
				_log.DebugFormat("AVVM.{0} subscribe CacheOnly", Name);

			// Before the first value the cache-only max age applies; after it, ttl is null and
			// cached data only previews the follow-up fetch.
			var ttl = (_gotFirstValue) ? null : _cacheOnlyMaxAge;

			using (var tx = new QueryCacheTransaction(CachePolicy.CacheOnly, ttl))
			{
				IAsyncValue<TSource> source;
				using (_trace.WriteEventActivity(1, 2,
					Name, "CacheOnly"))
				{
					source = _asyncValueFactory();
				}


				using (_trace.WriteEventActivity(3, 4,
					Name, "CacheOnly"))
				{
					_currentSubscription.Disposable = source.Select(x => _toResult(x)).Finally(() =>
					{
						// When the read ends or is disposed, a fetch with the refresh policy is
						// scheduled, unless a max age applied and the state already counts as
						// completed.
						if (ttl != null && CurrentFullState.State.IsCompleted())
							return;

						var policy = _refreshCachePolicy;
						using (Performance.Measure(Name + "." + policy))
						{
							_fetchScheduler.Schedule(() => InitFetch(policy, _refreshCacheTtl));
						}

						// A read that ended while still Waiting falls back to Initialized.
						if (CurrentFullState.State == AsyncValueDataState.Waiting)
						{
							if (_log.IsDebugEnabled)
								_log.DebugFormat("AVVM subscription canceled.");
							SetState(AsyncValueDataState.Initialized, null);
						}
					})
						.Subscribe(value =>
						{
							// With a max age, a cached value counts as fresh: it is shown as
							// ValuePresent and re-fetched after the auto-refresh delay if one is
							// set.
							if (ttl != null)
							{
								if (_isEmptyPredicate != null && _isEmptyPredicate(value))
								{
									SetState(AsyncValueDataState.Empty,
											 new ValueContext(null, CachePolicy.CacheOnly));
								}
								else if (value != null)
								{
									_gotFirstValue = true;
									SetState(AsyncValueDataState.ValuePresent, new ValueContext(value, CachePolicy.CacheOnly));
									_startingData = null;

									if (_autoRefreshDelay != null)
									{
										_fetchScheduler.Schedule(_autoRefreshDelay.Value, () =>
										{
											SetState(AsyncValueDataState.Refreshing, CurrentFullState.ValueContext);
											using (Performance.Measure(Name + "." + _refreshCachePolicy))
											{
												InitFetch(_refreshCachePolicy, _refreshCacheTtl);
											}
										})
											.DisposeWith(_disposables);
									}
								}
							}
							else
							{
								// Without a max age, a cached value stays Refreshing, because the
								// fetch scheduled in Finally follows.
								if (_isEmptyPredicate != null && _isEmptyPredicate(value))
								{
									SetState(AsyncValueDataState.Waiting);
								}
								else if (value != null)
								{
									_startingData = null;
									_gotFirstValue = true;
									SetState(AsyncValueDataState.Refreshing, new ValueContext(value, CachePolicy.CacheOnly));
								}
							}
						},
						error =>
						{
							this.Log().Error(Name + ".CacheOnly.Subscribe error", error);
							SetState(AsyncValueDataState.Waiting);
						},
						() =>
						{
							// An empty cache before any value leaves the view Waiting for the
							// follow-up fetch.
							if (!_gotFirstValue && CurrentFullState.State != AsyncValueDataState.Refreshing)
							{
								SetState(AsyncValueDataState.Waiting);
							}
						});
				}
			}
		}

		/// <summary>
		/// Shows starting data as ValuePresent, tagged CacheOnly. Unless it is final, it then
		/// schedules a fetch with the same policy and clears _startingData so that later InitFetch
		/// calls take the normal paths.
		/// </summary>
		private void FetchStartingData(CachePolicy cachePolicy, TimeSpan? cacheTtl)
		{
			if (CurrentFullState.State != AsyncValueDataState.ValuePresent)
			{
				SetState(AsyncValueDataState.ValuePresent,
						 new ValueContext(_startingData, CachePolicy.CacheOnly));
			}

			if (!_startingDataIsFinal)
			{
				var nextCallIsCacheOnly = cachePolicy == CachePolicy.CacheOnly;
				_fetchScheduler.Schedule(() =>
				{
					SetState(AsyncValueDataState.Refreshing, CurrentFullState.ValueContext);
					_startingData = null;
					if (nextCallIsCacheOnly)
					{
						using (Performance.Measure(Name + ".CacheOnly"))
						{
							FetchCacheOnly();
						}
					}
					else
					{
						FetchGeneric(cachePolicy, cacheTtl);
					}
				})
					.DisposeWith(_disposables);
			}
		}

		private void FetchGeneric(CachePolicy cachePolicy, TimeSpan? cacheTtl)
		{
			if (_log.IsDebugEnabled)
				_log.DebugFormat("AVVM.{0} subscribe {1}/{2}", Name, cachePolicy, cacheTtl);

			// The transaction applies the policy and TTL to the query-cache calls made while the
			// source is created and subscribed.
			using (new QueryCacheTransaction(cachePolicy, cacheTtl))
			{
				IAsyncValue<TSource> source;
				using (_trace.WriteEventActivity(1, 2,
					Name, cachePolicy.ToString()))
				{
					source = _asyncValueFactory();
				}


				using (_trace.WriteEventActivity(3, 4,
					Name, cachePolicy.ToString()))
				{
					_currentSubscription.Disposable = source
						.Select(x => _toResult(x))
						.Finally(() =>
						{
							// If the source ends or is cancelled while Refreshing, state returns
							// to ValuePresent when a value exists and to Initialized otherwise.
							if (CurrentFullState.State == AsyncValueDataState.Refreshing)
							{
								if (_gotFirstValue)
								{
									SetState(AsyncValueDataState.ValuePresent, CurrentFullState.ValueContext);
								}
								else
								{
									if (_log.IsDebugEnabled)
										_log.DebugFormat("AVVM subscription canceled ({0}).", cachePolicy);
									SetState(AsyncValueDataState.Initialized);
								}
							}
						})
						.Subscribe(next =>
						{
							// Values matched by the empty predicate show Empty; all others become
							// the presented value.
							if (_isEmptyPredicate != null && _isEmptyPredicate(next))
							{
								SetState(AsyncValueDataState.Empty, new ValueContext(null, cachePolicy));
							}
							else
							{
								_gotFirstValue = true;
								SetState(AsyncValueDataState.ValuePresent, new ValueContext(next, cachePolicy));
							}
						},
							error =>
							{
								// Once a value exists, errors keep it displayed unless
								// _showErrorWhenValuePresent is set. Otherwise the Error state
								// drops the value and resets _gotFirstValue, so the next fetch
								// starts as Waiting.
								if (_gotFirstValue && !_showErrorWhenValuePresent)
								{
									if (_log.IsDebugEnabled)
										_log.DebugFormat("Ignoring error, displaying existing value");

									SetState(AsyncValueDataState.ValuePresent, CurrentFullState.ValueContext);
								}
								else
								{
									_gotFirstValue = false;
									SetState(AsyncValueDataState.Error, null, error);
								}

								this.Log().Error(Name + "." + cachePolicy + ".Subscribe error, state=" + CurrentState, error);
							},
							() =>
							{
								// empty
								if (!_gotFirstValue)
								{
									// Completion without any value means the source produced
									// nothing, shown as Empty.
									SetState(AsyncValueDataState.Empty, new ValueContext(null, cachePolicy));
								}
							});
				}
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float?")]
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Safe to call repeatedly: the trigger is subscribed at most once, and the lock lets only
		/// the first call leave NotInitialized.
		/// </summary>
		public void ViewInitialized()
		{
			if (_refreshTrigger != null && !_isRefreshTriggerSubscribed)
			{
				_isRefreshTriggerSubscribed = true;
				// Each trigger registration fetches with its own policy and TTL, falling back to
				// the refresh ones when they are null.
				_schedulers.ThreadPool.Schedule(
					() => _refreshTrigger.ObserveOn(_schedulers.ThreadPool)
							  .Subscribe(r => InvokeFetch(false, r.Policy ?? _refreshCachePolicy, r.Ttl ?? _refreshCacheTtl),
									   ex => this.Log().Error("Refresh Trigger Error", ex))
							  .DisposeWith(_disposables));
			}

			lock (this)
			{
				if (CurrentFullState.State != AsyncValueDataState.NotInitialized)
					return;
				SetState(AsyncValueDataState.Initialized);
			}

			if (_startingDataSelector != null)
			{
				_startingData = _startingDataSelector();
			}


			// Auto-fetch runs only when a delay is configured, starting from the cache when
			// _startFromCache is set. A closed gate postpones it until the gate opens.
			Action inner = () =>
			{
				if (_disposed)
					return;
				if (_autoFetchDelayOnInitialized != null)
				{
					InvokeFetch(true,
						_startFromCache ? CachePolicy.CacheOnly : _refreshCachePolicy,
						_refreshCacheTtl);
				}
			};

			if (_initGate != null && _initGate.IsClosed())
			{
				_initGate.OnOpened(() => inner.Invoke());
			}
			else
			{
				inner.Invoke();
			}
		}

		/// <summary>
		/// Raises Fetching even after disposal, then schedules InitFetch. Example: with no value
		/// yet and no starting data the fetch shows Waiting; after a first value, or with starting
		/// data, it shows Refreshing.
		/// </summary>
		private void InvokeFetch(bool onInitialization, CachePolicy cachePolicy, TimeSpan? cacheTtl)
		{
			Performance.Increment("AVVM.TotalFetch");
			if (Fetching != null)
			{
				Fetching(this, new FetchingEventArgs(this, cachePolicy));
			}

			if (_disposed)
			{
				_log.DebugFormat("AVVM.{0} InvokeFetch({1}, {2}, {3}) NOT EXECUTED : avvm was disposed.", Name, onInitialization, cachePolicy, cacheTtl);
				return;
			}
			if (_log.IsDebugEnabled)
				_log.DebugFormat("AVVM.{0} InvokeFetch({1}, {2}, {3})", Name, onInitialization, cachePolicy, cacheTtl);

			AsyncValueDataState fetchingState = (_gotFirstValue || _startingData != null)
				? AsyncValueDataState.Refreshing
				: AsyncValueDataState.Waiting;

			if (_startingData != null)
				SetState(AsyncValueDataState.Refreshing, new ValueContext(_startingData, cachePolicy));

			if (onInitialization)
			{
				// Initialization fetches wait the configured delay, then re-check the gate and
				// re-queue themselves if it has closed in the meantime.
				_fetchScheduler.Schedule(_autoFetchDelayOnInitialized.Value, () =>
				{
					if (_initGate != null && _initGate.IsClosed())
					{
						_initGate.OnOpened(() => InvokeFetch(true, cachePolicy, cacheTtl));
						return;
					}

					if (_disposables.IsDisposed)
						return;

					if (_log.IsDebugEnabled)
						_log.DebugFormat("AVVM.{0} Fetch scheduled", Name);

					SetState(fetchingState, CurrentFullState.ValueContext);
					using (Performance.Measure(Name + "." + cachePolicy))
					{
						InitFetch(cachePolicy, cacheTtl);
					}
				})
					.DisposeWith(_disposables);
			}
			else
			{
				_fetchScheduler.Schedule(() =>
				{
					SetState(fetchingState, CurrentFullState.ValueContext);
					using (Performance.Measure(Name + "." + cachePolicy))
					{
						InitFetch(cachePolicy, cacheTtl);
					}
				})
					.DisposeWith(_disposables);
			}
		}

		/// <summary>
		/// Compares the new value with the current one through Equality(). If they are equal but
		/// are different instances, the new instance goes to the removal callback and the current
		/// context is kept, so bound views keep the old object. If they are not equal, the old
		/// value goes to the removal callback. The state is then replaced and published, and
		/// publishing after disposal is logged instead of thrown.
		/// </summary>
		private void SetState(AsyncValueDataState dataState, ValueContext valueContext = null, Exception error = null)
		{
			var currentValueContext = CurrentFullState.ValueContext;

			var wasAlreadyInValuePresentState = (currentValueContext != null && currentValueContext.Value.Equality().Equals(valueContext?.Value));

			var isTheSameValue = CurrentFullState.ValueContext?.Value == valueContext?.Value;

			if (wasAlreadyInValuePresentState)
			{
				if (!isTheSameValue)
				{
					if (currentValueContext.Value != null)
					{
						OnRemoveValue(valueContext.Value);
						valueContext = CurrentFullState.ValueContext;
					}
				}
			}
			else
			{
				OnRemoveValue(CurrentFullState.ValueContext?.Value);
			}

			_privateState = new AsyncValueState(dataState, valueContext, error);
			try
			{
				_state.OnNext(_privateState);
			}
			catch (ObjectDisposedException odex)
			{
				_log.Warn("AVVM state changed after disposed.", odex);
			}

			if (_log.IsDebugEnabled)
				_log.DebugFormat("AVVM.{0} state={1}", Name, dataState);
		}

		/// <summary>
		/// Null values are ignored; others are cast to TResult for the callback.
		/// </summary>
		private void OnRemoveValue(object removed)
		{
			if (removed != null)
				_onRemoveValue?.Invoke((TResult)removed);
		}

		/// <summary>
		/// Repeated calls do nothing. Publishes NotInitialized last, stops the current fetch,
		/// completes the state stream, then cancels scheduled work and the trigger subscription.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
				return;

			_disposed = true;

			if (_log.IsDebugEnabled)
				_log.DebugFormat("Disposing AVVM");

			SetState(AsyncValueDataState.NotInitialized);
			_currentSubscription.SafeDispose();
			_state.OnCompleted();
			_disposables.Dispose();
		}

		public override string ToString()
		{
			return string.Format("AVVM<{0}>[{1}]", typeof(TResult).Name, Name);
		}
	}
}
