using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Patterns.Persistence;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Views.Activities.Layouting;

namespace velneNex.Umbrella.Views.Activities.ViewPooling
{
	/// <summary>
	/// View pooling which is using activities stack as source of truth.
	/// </summary>
	public class SelfLearningPredictiveViewPool : IViewProvider, IDisposable
	{
		private readonly Func<IViewActivitiesController> _controllerProvider;
		private readonly Func<ILayoutRegistry> _layoutRegistryProvider;
		private readonly IDataPersister<ApplicationActivitiesData> _dataPersister;
		private readonly IScheduler _persistanceScheduler;
		private readonly IDisposable _initialization;

		private ApplicationActivitiesData _activitiesData;
		private IDictionary<string, LayoutViewInfos> _layouts;
		private readonly SynchronizedDictionary<int, WindowViewPoolsManager> _windows = new SynchronizedDictionary<int, WindowViewPoolsManager>();
		private readonly ReplayOneSubject<WindowViewPoolsManager[]> _windowsObservable = new ReplayOneSubject<WindowViewPoolsManager[]>(
			Schedulers.Default,
			new WindowViewPoolsManager[0]);

		/// <summary>
		/// Creates a new instance of the <see cref="SelfLearningPredictiveViewPool"/>.
		/// </summary>
		/// <param name="controllerProvider">A provider for the controller used to track the activities stack.</param>
		/// <param name="layoutRegistryProvider">A provider for the layout registry to extract the views/activities informations from.</param>
		/// <param name="dataPersister">A provider of the persister for <see cref="ApplicationActivitiesData"/> (ie. the data of the prediction algorithm).</param>
		/// <param name="persistanceScheduler">The scheduler used to run the persistance disk access.</param>
		public SelfLearningPredictiveViewPool(
			Func<IViewActivitiesController> controllerProvider,
			Func<ILayoutRegistry> layoutRegistryProvider,
			IDataPersister<ApplicationActivitiesData> dataPersister,
			IScheduler persistanceScheduler)
		{
			_controllerProvider = controllerProvider;
			_layoutRegistryProvider = layoutRegistryProvider;
			_dataPersister = dataPersister;
			_persistanceScheduler = persistanceScheduler;

			_initialization = _persistanceScheduler.ScheduleTask(async (ct, _) => await Initialize(ct));
		}

		/// <summary>
		/// Get an observable of all the windows managed by this instance.
		/// </summary>
		/// <remarks>
		/// This API is supposed to be used for debugging only.
		/// </remarks>
		internal IObservable<WindowViewPoolsManager[]> GetAndObserveWindows()
		{
			return _windowsObservable;
		}

		/// <summary>
		/// Gets an instance of the requested layout/view, either by reusing one in the pool or by creating a new one.
		/// </summary>
		/// <param name="infos">The type of layout in which we are asking a view instance.</param>
		/// <param name="windowId">The window in which we are asking a view instance.</param>
		/// <returns>A view instance.</returns>
		public global::Android.Views.View Get(LayoutViewInfos infos, int windowId)
			=> _windows
				.GetOrAdd(windowId, id => CreateWindow(id, Schedulers.FindCurrentDispatcher()))
				.Get(infos);

		/// <summary>
		/// Release the requested instance so it can be reused.
		/// </summary>
		/// <param name="infos">The type of layout in which we want to release the view.</param>
		/// <param name="view">The instance to release.</param>
		public void Release(LayoutViewInfos infos, int windowId, global::Android.Views.View view)
			=> _windows
				.GetOrAdd(windowId, id => CreateWindow(id, Schedulers.FindCurrentDispatcher()))
				.Release(infos, view);

		private WindowViewPoolsManager CreateWindow(int windowId, IScheduler dispatcher)
		{
			var window = new WindowViewPoolsManager(_layouts, _activitiesData, windowId, dispatcher);
			_windowsObservable.OnNext(_windows.Values.Concat(window).ToArray());

			return window;
		}

		private async Task<IDisposable> Initialize(CancellationToken ct)
		{
			var controller = _controllerProvider();

			_layouts = _layoutRegistryProvider()
				.GetLayouts()
				.SelectMany(l => l.Views)
				.ToDictionary(v => v.Activity, StringComparer.OrdinalIgnoreCase);

			var data = await _dataPersister.Load(ct);
			if (data == null)
			{
				data = new ApplicationActivitiesData { Version = 1 };
			}
			else if (data.Version != 1)
			{
				this.Log().Error("The ApplicationActivitiesData is not from a valid version. Preloading is disabled.");
				return Disposable.Empty;
			}
			_activitiesData = data;

			foreach (var window in _windows.Values)
			{
				window.SetProperties(_layouts, data);
			}

			return TrackUser(controller)
				.SelectManyDisposePrevious((_, ct2) => Persist(ct2, data), _persistanceScheduler)
				.Do(
					_ => { },
					e => this.Log().Error("User tracking failed, will retry in 3 sec.", e))
				.Retry(TimeSpan.FromSeconds(3), _persistanceScheduler)
				.Subscribe(
					_ => { },
					e => this.Log().Error("** NEVER REACHED ** User tracking failed", e));
		}

		private IObservable<Unit> TrackUser(IViewActivitiesController controller)
		{
			return controller
				.GetAndObserveStack(500)
				.Select(stack => stack.GlobalStack
					.GroupBy(a => a.View.WindowId)
					.ToDictionary(group => group.Key, group => new
					{
						all = group.Select(a => a.Activity.Name),
						actives = group.Where(a => stack.GlobalActives.Contains(a)).Select(a => a.Activity.Name).ToArray(),
					}))
				.SelectWithPreviousValue((previousStack, newStack) => newStack.Select(kvp => new
				{
					windowId = kvp.Key,
					sources = previousStack?.GetValueOrDefault(kvp.Key)?.actives ?? Enumerable.Empty<string>(),
					started = kvp.Value.all.Except(previousStack?.GetValueOrDefault(kvp.Key)?.all ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase),
				}))
				.Do(updates =>
				{
					foreach (var update in updates)
					{
						WindowViewPoolsManager manager;
						if (_windows.TryGetValue(update.windowId, out manager))
						{
							foreach (var source in update.sources)
							{
								foreach (var started in update.started)
								{
									manager.NotifyActivityStarted(source, started);
								}
							}
						}
					}
				})
				.SelectUnit();
		}

		private async Task Persist(CancellationToken ct, ApplicationActivitiesData original)
		{
			var activities = original.Activities == null
				? new Dictionary<string, ActivityData[]>(StringComparer.OrdinalIgnoreCase)
				: new Dictionary<string, ActivityData[]>(original.Activities, StringComparer.OrdinalIgnoreCase);

			var value = _windows
				.Values
				.Select(window => window.GetWindowPredictionData())
				.Where(kvp => kvp.HasValue)
				.Select(kvp => kvp.Value);

			activities.Merge(value);

			var data = new ApplicationActivitiesData
			{
				Version = 1,
				Activities = activities,
			};
			await _dataPersister.Save(ct, data);
		}

		public void Dispose()
		{
			_initialization.Dispose();

			_windows.Values.DisposeAllOrLog("Failed to dispose a WindowManager");
			_windowsObservable.Dispose();
		}
	}
}
