/*
 * Keeps pools of Android views per activity for one window and preloads views in idle time, based
 * on which activities that window shows. Get and Release are the entry points. Get records each
 * newly requested activity, which lets RefreshConfig match the window against
 * ApplicationActivitiesData and derive the preloadable set, and then reschedules a preload pass.
 * Each pass runs on the main dispatcher's idle callback, adds one view to the first pool below its
 * allowed count and schedules the next pass. Once the window is settled, GetWindowPredictionData
 * turns pool usage back into activity data for that window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using System.Diagnostics;
using Android.Views;
using Uno.Presentation.Binding;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Equality;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Patterns.Pooling;
using DateTimeOffset = System.DateTimeOffset;
using Activator = System.Activator;
using TimeSpan = System.TimeSpan;
using IFrameworkElement = Windows.UI.Xaml.IFrameworkElement;
using IDataContextProvider = Windows.UI.Xaml.IDataContextProvider;
using CoreDispatcher = Windows.UI.Core.CoreDispatcher;

namespace velneNex.Umbrella.Views.Activities.ViewPooling
{
	internal class WindowViewPoolsManager : IDisposable
	{
		// The count of window managers.
		// This allow to generate a unique default id for anonymous windows.
		private static int _windowCount;

		/// <summary>
		/// Taken from the static counter at construction, so each manager gets a distinct number
		/// for its fallback names even when managers are created on different threads.
		/// </summary>
		private readonly int _windowInstance = Interlocked.Increment(ref _windowCount);
		private string _windowName;
		/// <summary>
		/// Once true, RefreshConfig returns at once, so the window choice and the preloadable set
		/// stop changing, including after SetProperties.
		/// </summary>
		private bool _isConfigured;
		private ApplicationActivitiesData _data;
		private IDictionary<string, LayoutViewInfos> _layouts;

		private readonly SynchronizedDictionary<string, ActivityViewPool> _pools = new SynchronizedDictionary<string, ActivityViewPool>();
		private readonly int _windowId;
		private readonly IScheduler _dispatcher;
		/// <summary>
		/// Holds the pending preload pass. Assigning a new one disposes the previous one, so at
		/// most one pass is scheduled at a time.
		/// </summary>
		private readonly SerialDisposable _preloading = new SerialDisposable();

		/// <summary>
		/// Keys compare ignoring case. RefreshConfig replaces the whole map, and preload passes
		/// read it.
		/// </summary>
		private IDictionary<string, ActivityData> _preloadableActivities = new Dictionary<string, ActivityData>();
		/// <summary>
		/// Activities in the order Get first saw them. Preload walks this list newest first.
		/// </summary>
		private ImmutableList<string> _requested = ImmutableList<string>.Empty;

		#region Diagnostics

		private readonly Subject<Unit> _diagnostics_stateChanged = new Subject<Unit>();

		#endregion

		public WindowViewPoolsManager(IDictionary<string, LayoutViewInfos> layouts, ApplicationActivitiesData data, int windowId, IScheduler dispatcher)
		{
			_layouts = layouts;
			_data = data;
			_windowId = windowId;
			_dispatcher = dispatcher;
		}

		/// <summary>
		/// Until a window is settled, this falls back to a name built from the instance number.
		/// </summary>
		public string WindowName => _windowName ?? "Dynamic unkown window #{0}".InvariantCultureFormat(_windowInstance);

		public IEnumerable<ActivityViewPool> Pools => _pools.Values.OrderBy(pool => pool.Activity);
		
		/// <summary>
		/// Notifications reach subscribers on the default scheduler, not on the thread that created
		/// a pool or refreshed the config.
		/// </summary>
		public IObservable<Unit> ObserveStateChanged()
			=> _diagnostics_stateChanged.ObserveOn(Schedulers.Default);

		public View Get(LayoutViewInfos infos)
		{
			if (!_requested.Contains(infos.Activity))
			{
				_requested = _requested.Add(infos.Activity);

				// Passes false because the TryStartPreloading call below reschedules the pass
				// anyway, with the requested view first.
				RefreshConfig(false);
			}

			TryStartPreloading(infos);

			return _pools
				.GetOrAdd(infos.Activity, _ => CreatePool(infos))
				.GetOrCreateInstance();
		}

		public void Release(LayoutViewInfos infos, View view)
		{
			// It's a bit hacky, but it's the easiest way to know if we have to clear the view's DataContext,
			// which will release all bindings (detach event handler and avoid memory leaks).
			if (view is IFrameworkElement element)
			{
				// Element views go back to the pool only after a half-second delay and an idle
				// slot, with their DataContext cleared first. Other views are released at once.
				IdleDispatch(TimeSpan.FromSeconds(.5), () =>
				{
					element.DataContext = null;

					_pools
						.GetOrAdd(infos.Activity, _ => CreatePool(infos))
						.ReleaseInstance(view);
				});
			}
			else
			{
				_pools
					.GetOrAdd(infos.Activity, _ => CreatePool(infos))
					.ReleaseInstance(view);
			}
		}

		private ActivityViewPool CreatePool(LayoutViewInfos infos)
			=> CreatePool(infos.Activity, infos.View);

		private ActivityViewPool CreatePool(string activity, Type view)
		{
			// Each new pool raises a diagnostics notification.
			var pool = new ActivityViewPool(activity, view, CreateView, 3);
			_diagnostics_stateChanged.OnNext();
			return pool;
		}

		public void SetProperties(IDictionary<string, LayoutViewInfos> layouts, ApplicationActivitiesData data)
		{
			_layouts = layouts;
			_data = data;

			RefreshConfig();
		}

		private void RefreshConfig(bool autoLaunchPreloading = true)
		{
			if (_isConfigured)
			{
				return;
			}

			// The type pattern also serves as a null check: without data, nothing is configured
			// and nothing is logged.
			if (_data is ApplicationActivitiesData activitiesData)
			{
				ActivityData[] windowActivities;

				var requested = _requested.Data;

				if (_windowName.HasValue())
				{
					// We are on the right window ;)
					windowActivities = activitiesData.Activities?.GetValueOrDefault(_windowName) ?? new ActivityData[0];
					_isConfigured = true;
				}
				else if (activitiesData.Activities?.None() ?? true)
				{
					// User did not configured any window based prefetching, we nevertheless require to
					// make each new window collect currently used activities in order to build a dynamic prefetching predictions
					windowActivities = new ActivityData[0];
					_windowName = "Anonymous window #{0}".InvariantCultureFormat(_windowInstance);
					_isConfigured = true;
				}
				else if (FindWindow(activitiesData, requested) is Tuple<string, ActivityData[], int> window)
				{

					// An unsettled match still feeds this window's activities to preloading. Only
					// the name and the pool pruning wait for a score of at least 4.
					windowActivities = window.Item2;
					_isConfigured = window.Item3 >= 4; // keep updating until we get a 4 score delta between windows
					if (_isConfigured)
					{
						_windowName = window.Item1;
					}
				}
				else
				{
					this.Log().Error("We are not able to determine window properties. Prefetching is disabled.");
					return;
				}

				// ToDictionary throws if the window lists the same activity twice, ignoring case.
				var activitiesToPreload = windowActivities.ToDictionary(a => a.Activity, StringComparer.OrdinalIgnoreCase);

				if (_isConfigured)
				{
					// Drops pools for activities that are neither preloadable in this window nor
					// ever requested, so pools created before the window was known are released.
					foreach (var activity in _pools.Keys.Where(activity => !activitiesToPreload.ContainsKey(activity) && !requested.Contains(activity, StringComparer.OrdinalIgnoreCase)).ToArray())
					{
						_pools.TryRemove(activity, out var unused);
					}
				}

				_preloadableActivities = activitiesToPreload;

				if (autoLaunchPreloading)
				{
					TryStartPreloading();
				}

				_diagnostics_stateChanged.OnNext();
			}
		}

		private Tuple<string, ActivityData[], int> FindWindow(ApplicationActivitiesData activitiesData, string[] requested)
		{
			// We don't have any info about what's displayed on the screen, wait until we navigate before launching any preloading.
			if (requested.None())
			{
				return null;
			}

			var windows = activitiesData
				.Activities
				.Select(kvp => new { matchingActivities = kvp.Value.Count(activity => requested.Contains(activity.Activity, StringComparer.OrdinalIgnoreCase)), windowName = kvp.Key, activities = kvp.Value })
				.Where(x => x.matchingActivities > 0) // at least one matching activity
				.OrderByDescending(x=>x.matchingActivities) // order by preloadable activities count DESC
				.ToArray();
			
			var window = windows.FirstOrDefault();
			if (window == null)
			{
				return null;
			}
			var activities = window.activities;
			// 3 Possible case:
			// 1) If one window, we set it with a the reached activity count as score (so it'always the choosen one). 
			// 2) If a second window and its deltat is above threshold (e.g. 4), the second one will be choosen.
			// 3) If a second window and its diff is below threshold, wait to have a better hint.
			var score = windows.Length == 1 ? window.matchingActivities : windows[0].matchingActivities - windows[1].matchingActivities;
			return new Tuple<string, ActivityData[], int>(window.windowName, activities, score);
		}

		private void TryStartPreloading(LayoutViewInfos requestedView = null)
		{
			// A requested view always reschedules and replaces any pending pass. Without one, a
			// pass is scheduled only when none is pending.
			if (_preloadableActivities.Any() && (requestedView != null || _preloading.Disposable == null))
			{
				_preloading.Disposable = IdleDispatch(TimeSpan.FromSeconds(1), () => Preload(requestedView));
			}
		}

		private void Preload(LayoutViewInfos requestedView = null)
		{
			var delegatePreload = false;
			try
			{
				// Candidates in priority order: activities reached from the requested view, then
				// activities reached from earlier requests, newest first, then every preloadable
				// activity by ascending score.
				var activities = GetReachedActivities(new[] { requestedView?.Activity }.Concat(_requested.Data.Reverse()).Trim())
					.Concat(_preloadableActivities.OrderBy(kvp => kvp.Value.Score));

				var incompletePool = FindIncompletePool(activities);
				if (incompletePool != null)
				{
					incompletePool.PreloadInstance();
					delegatePreload = true;
				}
			}
			finally
			{
				// Cleared before rescheduling so the parameterless TryStartPreloading call below
				// is not blocked by this pass. After a pool was topped up, the pass repeats after
				// another delay, one view per pass, until no pool qualifies.
				_preloading.Disposable = null;
				if (delegatePreload)
				{
					TryStartPreloading();
				}
			}
		}

		private IEnumerable<KeyValuePair<string, ActivityData>> GetReachedActivities(IEnumerable<string> fromActivities)
		{
			// Each source's targets keep their ascending order. Activities that are not
			// preloadable in this window are still returned, paired with null data.
			return fromActivities
				.Distinct()
				.SelectMany(GetReachedActivities)
				.Distinct()
				.Select(activity => new KeyValuePair<string, ActivityData>(activity, _preloadableActivities.GetValueOrDefault(activity)));
		}

		private IEnumerable<string> GetReachedActivities(string fromActivity)
			=> _preloadableActivities
				.GetValueOrDefault(fromActivity)
				?.ReachedActivities
				.OrderBy(kvp => kvp.Value)
				.Select(kvp => kvp.Key)
				?? Enumerable.Empty<string>();

		/// <summary>
		/// Lazy evaluation stops at the first eligible pool, so pools are created only up to that
		/// one, and only for activities that have a layout view type. A pool qualifies while its
		/// total is below MaxAliveCount, or below 1 without data. For example, MaxAliveCount 2 with
		/// one instance triggers a preload.
		/// </summary>
		private Pool<View> FindIncompletePool(IEnumerable<KeyValuePair<string, ActivityData>> activities) => activities
			.Distinct(FuncEqualityComparer<KeyValuePair<string, ActivityData>>.Create(kvp => kvp.Key, StringComparer.OrdinalIgnoreCase))
			.Select(kvp => new
			{
				data = kvp.Value,
				pool = _layouts
					.GetValueOrDefault(kvp.Key)?.View
					.SelectOrDefault(t => _pools.GetOrAdd(kvp.Key, _ => CreatePool(kvp.Key, t)))

			})
			.Where(x => x.pool != null && x.pool.IsPreloadingEnabled && x.pool.CanPreload && x.pool.Total < (x.data?.MaxAliveCount ?? 1))
			.Select(x => x.pool)
			.FirstOrDefault();

		/// <summary>
		/// Ignored when the source activity has no pool yet.
		/// </summary>
		internal void NotifyActivityStarted(string sourceActivity, string startedActivity)
		{
			if (_pools.TryGetValue(sourceActivity, out var sourcePool))
			{
				sourcePool.NotifyActivityStarted(startedActivity);
			}
		}

		internal KeyValuePair<string, ActivityData[]>? GetWindowPredictionData()
		{
			if (!_isConfigured)
			{
				return null;
			}

			// Merges each pool's observed usage into the known data. For example, MaxAliveCount 1
			// and Score 10 with MaxInUse 2 give MaxAliveCount 2 and Score 12. A pool without
			// preload data starts from 1 and 0.
			var activities = _pools
				.Select(kvp => new { kvp, next = _preloadableActivities.GetValueOrDefault(kvp.Key) })
				.Select(x => new ActivityData
				{
					Activity = x.kvp.Key,
					MaxAliveCount = Math.Max(x.next?.MaxAliveCount ?? 1, x.kvp.Value.MaxInUse),
					Score = (x.next?.Score ?? 0Ul) + (ulong)x.kvp.Value.MaxInUse,
					ReachedActivities = x.kvp.Value.GetReachedActivities(x.next?.ReachedActivities)
				})
				.ToArray();

			return new KeyValuePair<string, ActivityData[]>(WindowName, activities);
		}

		public void Dispose()
		{
			// Cancels any pending preload pass and disposes the diagnostics subject.
			_preloading.Dispose();
			_diagnostics_stateChanged.Dispose();
		}

		private static View CreateView(Type viewType)
		{
			// Prefers the factory from the bindable metadata provider and falls back to reflection
			// through the parameterless constructor.
			var viewMetadata = BindingPropertyHelper.BindableMetadataProvider?.GetBindableTypeByType(viewType);
			if (viewMetadata != null)
			{
				return (View)viewMetadata.CreateInstance()();
			}
			return (View)Activator.CreateInstance(viewType);
		}
		/// <summary>
		/// Waits out the delay on the default scheduler, then queues the action on the main
		/// dispatcher's idle callback. With a positive delay the returned handle is the
		/// scheduler's, so disposing it stops the action only while the delay is still pending.
		/// </summary>
		private static IDisposable IdleDispatch(TimeSpan delay, Action action)
		{
			if (delay > TimeSpan.Zero)
			{
				return Schedulers.Default.Schedule<object>(null, delay, (_, __) => IdleDispatch(TimeSpan.Zero, action));
			}
			var cancel = new CancellationDisposable();
			CoreDispatcher.Main.RunIdleAsync(args => action()).AsTask(cancel.Token);
			return cancel;
		}
	}
}
