/*
 * Wraps a view activity so it can be laid out. It starts the underlying activity instance through
 * the launcher, builds its view model lazily, and produces layoutable views on the UI thread.
 * CreateView first makes sure the activity is running, then schedules view-model creation on the
 * background scheduler, then replaces the LayoutableView held in the async reference. The first
 * view's content completes the task that the view-model factory waits on. Three async locks
 * separately serialize starting, view-model creation and stopping. Once the instance has started,
 * its condition summary drives the layoutable state, and a lost condition forces the view to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Threading;

using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Activities.Layouting;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Activities.ViewActivities;
using Android.Views;
using velneNex.Umbrella.Threading;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Equality;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Views.Services.ViewPresenters;

namespace velneNex.Umbrella.Views.Activities
{
	internal class ViewActivityInstance : IViewActivityInstance, ILayoutable, IDisposable
	{
		/// <summary>
		/// Guards TryStart so that the launcher is called at most once per instance. _instance is
		/// checked both before and after taking this lock.
		/// </summary>
		private readonly Threading.AsyncLock _instanceGate = new Threading.AsyncLock();
		private readonly Threading.AsyncLock _viewModelGate = new Threading.AsyncLock();
		private readonly Threading.AsyncLock _completionGate = new Threading.AsyncLock();
		private readonly ReplayOneSubject<LayoutableState> _layoutableState;
		private readonly AsyncReference<LayoutableView> _view;
		private readonly SingleAssignmentDisposable _instanceConditions = new SingleAssignmentDisposable();
		private readonly SingleAssignmentDisposable _viewModelCreationAndBinding = new SingleAssignmentDisposable();
		/// <summary>
		/// Completed with the Content of the first LayoutableView created. The view-model factory
		/// is handed this task, so binding can wait until a view exists.
		/// </summary>
		private readonly TaskCompletionSource<View> _viewModelViewProvider = new TaskCompletionSource<View>();

		private readonly IActivityLauncher _launcher;
		private readonly IViewModelFactory _factory;
		private readonly ViewActivitiesController _controller;
		private readonly ViewActivityInfos _activityInfos;
		private readonly LayoutViewInfos _layoutInfos;
		private readonly IScheduler _backgroundScheduler;

		private ActivityInstance _instance;
		private IEnumerable<KeyValuePair<string, object>> _instanceLaunchParameters;
		private ViewModelBase _viewModel;
		private ViewActivityView _activityView;

		private readonly InstanceActivationMode _activationMode;

		public ViewActivityInstance(ViewActivitiesController controller, ViewActivitiesGroupInstance group,
			ViewActivityInfos activityInfos, LayoutViewInfos layoutInfos, InstanceActivationMode mode,
			IActivityLauncher launcher, IViewModelFactory factory, IScheduler backgroundScheduler)
		{
			_launcher = launcher;
			_factory = factory;
			_controller = controller;
			_activityInfos = activityInfos;
			_layoutInfos = layoutInfos;
			_backgroundScheduler = backgroundScheduler;
			this.Group = group;
			this._activationMode = mode;

			this._layoutableState = new ReplayOneSubject<LayoutableState>(backgroundScheduler, LayoutableState.Default);
			this._view = new AsyncReference<LayoutableView>(null, backgroundScheduler);

			this.Id = Guid.NewGuid();
			// Combines the instance Id, the activity infos and the background scheduler's current
			// time at construction.
			this.ViewId = new InstanceViewId(this.Id, this._activityInfos, backgroundScheduler.Now);
		}

		public Guid Id { get; }

		IViewActivitiesGroupInstance IViewActivityInstance.Context => this.Group;
		public ViewActivitiesGroupInstance Group { get; }
		public int Depth => this._activityInfos.Depth;
		public IViewActivity Activity => this._activityInfos.Activity;
		public IViewActivityView View => _activityView;

		public IObservable<ILayoutedView> GetAndObserveView()
			=> _view.GetAndObserve();

		public Task Stop(CancellationToken ct)
			=> Stop(ct, false);

		/// <summary>
		/// force is passed straight to Group.Stop. UpdateState passes true when conditions are lost
		/// or when handling a state fails.
		/// </summary>
		public async Task Stop(CancellationToken ct, bool force)
		{
			using (await _completionGate.LockAsync(ct))
			{
				if (this.Log().IsInfoEnabled)
				{
					this.Log().InfoFormat("Stopping view '{0}' ({1})", this.Activity.Name, this.Id);
				}

				await Group.Stop(ct, this, force);
			}
		}

		#region ILayoutable

		IViewId ILayoutable.ViewId => ViewId;
		public InstanceViewId ViewId { get; private set; }

		IObservable<LayoutableState> ILayoutable.GetAndObserveState()
			=> _layoutableState;

		async Task<ILayoutableView> ILayoutable.CreateView(CancellationToken ct, LayoutingInfos layoutingInfos)
		{
			// A null dispatcher means the caller is not on a UI thread, and no view can be built
			// without one.
			var dispatcher = Concurrency.Schedulers.FindCurrentDispatcher();
			if (dispatcher == null)
			{
				throw new InvalidOperationException("CreateView must be invoked on UI thread.");
			}

			// Every view and the ViewActivityView created here use window id 0.
			var windowId = 0;

			// Ensure that activity instance was created in order to wait for it's resolution asynchronously
			// even if created view will never be mounted (e.g. ViewModel was removed before it gets mounted)
			await this.EnsureIsRunning(ct);

			// Ensure view (and VM) creation is not single threaded,
			// so even if this view has been created and initialized, it does not
			// preven next to be created ASAP.
			if (_viewModelCreationAndBinding.Disposable == null)
			{
				_viewModelCreationAndBinding.Disposable = _backgroundScheduler.ScheduleTask(async (ct2, _) => await this.GetViewModel(ct2, null));
			}

			var result = await this._view.Update(ct, async (ct2, oldView) =>
			{
				// The previous view is disposed before its replacement is built, so the reference
				// holds at most one live view.
				oldView?.Dispose();

				var view = new LayoutableView(_layoutInfos, layoutingInfos, windowId, _controller.ViewProvider, dispatcher, _backgroundScheduler);
				// Enforced through a lambda, so each read gets the current _viewModel, which can
				// still be null until creation finishes.
				view.EnforceDataContext(() => _viewModel);
				view.LinkDisposable(Disposable.Create(() => this.Group.Pause(this)));
				// When the view is disposed, the group is paused and the reference is cleared only
				// if it still points to this view. A newer view stored meanwhile is left
				// untouched.
				view.LinkDisposable(Disposable.Create(() => _view.RunAsync((ct3, reference) => reference.CompareClear(ct3, view))));

				if (_activityView == null) // Create it only at first view to be created, keep tracking of window id.
				{
					_activityView = new ViewActivityView(windowId, dispatcher, layoutingInfos);
					_viewModelViewProvider.TrySetResult(view.Content);
				}

				return view;
			});

			// Reported to the group after every CreateView, not just the first.
			Group.Started(this);

			return result;
		}

		Task<ViewModelBase> IViewActivityInstance.GetViewModel(CancellationToken ct)
			=> GetViewModel(ct, null);

		public async Task<ViewModelBase> GetViewModel(CancellationToken ct, IEnumerable<KeyValuePair<string, object>> parameters)
		{
			// Lock-free fast path. _viewModel is checked again under _viewModelGate before
			// anything is created.
			if (_viewModel != null)
			{
				return _viewModel;
			}

			await EnsureIsRunning(ct, parameters);

			// We could await this result only if the EnsureIsRunning context parameters == parameters
			// But we actually don't care that much.
			using (await _viewModelGate.LockAsync(ct))
			{
				if (_viewModel == null)
				{
					// The factory receives the running instance's service locator and parameters.
					// Both root and child builders set this instance as owner before the group
					// adds its own configuration.
					return _viewModel = await _factory.CreateAndBind(ct, Activity.ViewModel, _ => _viewModelViewProvider.Task, ((IServiceLocatorProvider)_instance).ServiceLocator, _instance.Parameters,
						builder =>
						{
							builder.Owner.SetInstance(this);
							builder.Children(cvmb => cvmb.AppendViewModelBuilder(b =>
							{
								b.Owner.SetInstance(this);
								return b;
							}));

							_activityInfos.Group.Build(builder, _instance);
						});
				}
				else
				{
					return _viewModel;
				}
			}
		}

		public async Task<ViewActivityStartingResult> TryStart(CancellationToken ct, IEnumerable<KeyValuePair<string, object>> parameters = null)
		{
			// Materialized once, so the same snapshot is both compared and stored.
			parameters = parameters.Safe().ToArray();

			if (_instance != null)
			{
				// Compared in order, with keys matched ignoring case and values matched through
				// SafeEquals. For example, [("Id",1)] against [("id",1)] gives AlreadyRunning,
				// while [("Id",1)] against [("Id",2)] gives AlreadyRunningWithDifferentParameters.
				return _instanceLaunchParameters.SequenceEqual(parameters, _parametersComparer)
					? ViewActivityStartingResult.AlreadyRunning
					: ViewActivityStartingResult.AlreadyRunningWithDifferentParameters;
			}

			using (await _instanceGate.LockAsync(ct))
			{
				if (_instance != null) // Ensure once more that activities wasn't started in the meantime
				{
					return _instanceLaunchParameters.SequenceEqual(parameters, _parametersComparer)
						? ViewActivityStartingResult.AlreadyRunning
						: ViewActivityStartingResult.AlreadyRunningWithDifferentParameters;
				}

				try
				{
					// The group is passed under a reserved key but is not kept in
					// _instanceLaunchParameters, so it never affects the comparison above.
					var p = parameters.Concat(new KeyValuePair<string, object>("__ViewActivitiesGroup__", Group));
					var instance = await _launcher.Start(ct, Activity, p);
					// An Aborted result leaves _instance null, and the method then reports
					// Aborted.
					if (instance != ActivityInstance.Aborted)
					{
						// Condition watching is attached before _instance is published to the
						// lock-free checks.
						_instanceConditions.Disposable = EnsureConditions(instance);

						_instanceLaunchParameters = parameters;
						_instance = instance;
					}
				}
				catch (Exception e)
				{
					this.Log().Error($"Failed to start activity '{Activity.Name}'", e);
					throw;
				}

				return _instance == null ? ViewActivityStartingResult.Aborted : ViewActivityStartingResult.Running;
			}
		}

		private async Task EnsureIsRunning(CancellationToken ct, IEnumerable<KeyValuePair<string, object>> parameters = null)
		{
			if (_instance != null)
			{
				return;
			}

			// TryStart runs on the background scheduler. Only Aborted is turned into an exception;
			// both AlreadyRunning results leave _instance set.
			var start = await _backgroundScheduler.Run(ct2 => TryStart(ct2, parameters), ct);
			if (start == ViewActivityStartingResult.Aborted)
			{
				throw new InvalidOperationException($"Cannot start the activity '{Activity.Name}'.");
			}
		}

		private IDisposable EnsureConditions(ActivityInstance instance)
		{
			// Maps each summary to its global state and treats a failed subscription as Lost.
			// Repeated states are dropped, and each change is handed to UpdateState.
			var conditionsWatcher = instance
				.GetAndObserveConditionSummary()
				.Select(summary => summary.GlobalState)
				.Catch((Exception e) =>
				{
					this.Log().ErrorFormat("Conditions validation subcription failed for activity '{0}'. Will exit the view.", this.Activity.Name);

					return Observable.Return(ConditionValidationState.Lost, _backgroundScheduler);
				})
				.DistinctUntilChanged()
				.SelectManyDisposePrevious((state, ct) => UpdateState(ct, state))
				.Subscribe(
					_ => { },
					e => this.Log().ErrorFormat("Failed to change view state of activity '{0}'.", this.Activity.Name)
				);

			// By using stack global actives instead of stack top,
			// it allows a child to set conditions restorer to start a parent required activity (e.g. Authentication loss)
			var restorer = instance.AddConditionsRestoreGate(_controller.GetAndObserveStack(0).Select(stack => stack.GlobalActives.Contains(this)));

			// Both are disposed together through _instanceConditions.
			return new CompositeDisposable(restorer, conditionsWatcher);
		}

		private async Task UpdateState(CancellationToken ct, ConditionValidationState state)
		{
			try
			{
				// Satisfied restores the default layout state, Validating switches to Idle, and
				// Lost forces a stop.
				switch (state)
				{
					case ConditionValidationState.Satisfied:
						_layoutableState.OnNext(LayoutableState.Default);
						break;

					case ConditionValidationState.Validating:
						_layoutableState.OnNext(LayoutableState.Idle);
						break;

					case ConditionValidationState.Lost:
						await Stop(ct, true);
						break;

					default:
						throw new ArgumentOutOfRangeException(nameof(state), "Unknown state: " + state);
				}
			}
			catch (Exception)
			{
				// Any failure, including an unknown state, forces a stop and then rethrows so the
				// subscription's error handler logs it.
				await Stop(ct, true);
				throw;
			}
		}


		#endregion

		/// <summary>
		/// Matches on group and activity only, unlike Equals, which compares the unique Id.
		/// </summary>
		public bool IsEquivalentTo(ViewActivityInstance instance)
			=> Group == instance.Group && Activity == instance.Activity;

		public override bool Equals(object obj) =>
			(obj as ViewActivityInstance) is var it && it != null
			&& this.Id == it.Id;

		public override int GetHashCode() => this.Id.GetHashCode();

		/// <summary>
		/// Keys are compared ordinal-ignoring-case and values through SafeEquals; the hash XORs the
		/// key and value hashes.
		/// </summary>
		private static readonly IEqualityComparer<KeyValuePair<string, object>> _parametersComparer = new FuncEqualityComparer<KeyValuePair<string, object>>(
			(kvp1, kvp2) => kvp1.Key.Equals(kvp2.Key, StringComparison.OrdinalIgnoreCase)
				&& kvp1.Value.SafeEquals(kvp2.Value),
			kvp => kvp.Key.GetHashCode() ^ (kvp.Value?.GetHashCode() ?? 0)
		);

		/// <summary>
		/// Subscriptions and any pending view-model creation are released first, then the instance
		/// and view model, then the state subject and view reference.
		/// </summary>
		public void Dispose()
		{
			_instanceConditions.Dispose();
			_viewModelCreationAndBinding.Dispose();

			_instance?.Dispose();
			_viewModel?.Dispose();

			_layoutableState.Dispose();
			_view.Dispose();
		}
	}
}
