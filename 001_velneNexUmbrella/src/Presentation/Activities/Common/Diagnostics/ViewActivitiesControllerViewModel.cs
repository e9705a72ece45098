/*
 * Builds a diagnostics view of the view activities controller, with one entry per window, the
 * activity instances shown in each window, and commands to start, stop, abort or complete them.
 * Each stack snapshot from the controller passes through ToInstanceViewModels, which reuses view
 * models from a cache keyed by instance and disposes those whose instance has left the stack. The
 * view models are then grouped by window id into WindowViewModels sorted by title. The cache field
 * is replaced on each snapshot, so snapshots are expected to be handled one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Common.Diagnostics;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Activities.Layouting;
using ILayoutedView = velneNex.Umbrella.Presentation.Activities.ViewActivities.ILayoutedView;
using ViewActivityInstance = velneNex.Umbrella.Views.Activities.ViewActivityInstance;

namespace velneNex.Umbrella.Presentation.Activities.Common.Diagnostics
{
	public class ViewActivitiesControllerViewModel : ViewModelBase
	{
		/// <summary>
		/// Holds the instance view models from the previous snapshot, keyed by instance; it is
		/// swapped for a new dictionary on each snapshot.
		/// </summary>
		private IDictionary<IViewActivityInstance, ActivityInstanceViewModel> _viewModelsCache = new Dictionary<IViewActivityInstance, ActivityInstanceViewModel>();

		public ViewActivitiesControllerViewModel()
		{
			Build(vmb => vmb.Properties(pb => pb
				.Attach("Stack", GetAndObserveStack)

				.Attach("ActivitesRegistry", () => ServiceLocator.GetInstance<IViewActivitiesController>().ActivityRegistry)

				.AttachCommand<ViewActivityInfos, Unit>("Start", b => b
					.Execute(async (infos, ct) => await ServiceLocator
						.GetInstance<IViewActivitiesController>()
						.Start(ct, new ViewActivityRequest(infos.Activity.Name)))
					.Error(async e => this.Log().Error("Start failed", e)))

			));
		}

		/// <summary>
		/// Each snapshot becomes an array of window view models, with activities grouped by the
		/// window id of their view.
		/// </summary>
		private IObservable<IEnumerable<WindowViewModel>> GetAndObserveStack()
		{
			return ServiceLocator
				.GetInstance<IViewActivitiesController>()
				.GetAndObserveStack(200)
				.Select(stack => ToInstanceViewModels(stack)
					.GroupBy(vm => vm.Instance.View.WindowId)
					.Select(activities => this.CreateItemViewModel(() => new WindowViewModel(activities, stack.DefaultWindow)))
					.OrderBy(vm => vm.Title)
					.ToArray());
		}

		private IEnumerable<ActivityInstanceViewModel> ToInstanceViewModels(IViewActivityStack stack)
		{
			// Reused entries are removed from the old cache as they are taken, so whatever remains
			// afterwards belongs to instances no longer in the stack.
			var cached = _viewModelsCache;
			// Distinct gives an instance that appears in several of the six lists a single view
			// model; without it, ToDictionary would throw on the duplicate key.
			_viewModelsCache = stack.GlobalStack
				.Concat(stack.GlobalVisibles)
				.Concat(stack.GlobalActives)
				.Concat(stack.Stack)
				.Concat(stack.Actives)
				.Concat(stack.Visibles)
				.Distinct()
				.Select(instance =>
					cached.GetValueOrDefaultAndRemove(instance)
					?? this.CreateItemViewModel(() => new ActivityInstanceViewModel(instance)))
				.Do(vm =>
				{
					// The flags are pushed on each snapshot to reused view models as well as new
					// ones; ToDictionary forces this lazy Do step to run.
					vm.IsVisible.Value.OnNext(stack.GlobalVisibles.Contains(vm.Instance));
					vm.IsActive.Value.OnNext(stack.GlobalActives.Contains(vm.Instance));
				})
				.ToDictionary(vm => vm.Instance);

			// Note: Due to immutable collections used in implementation of ViewActivityStack, this may dispose the old instance of an activity
			cached.Values.DisposeAllOrLog("Failed to dispose old instance view model (the instance may leak).");

			// Returns a copy, so the caller's array is not affected when the cache is replaced on
			// the next snapshot.
			return _viewModelsCache.Values.ToArray();
		}

		public class WindowViewModel : ViewModelBase
		{
			private readonly IEnumerable<ActivityInstanceViewModel> _activities;

			public WindowViewModel(IGrouping<int, ActivityInstanceViewModel> activities, int? defaultWindowId)
			{
				var windowId = activities.Key;

				Build(vmb => vmb
					.Properties(pb => pb
						.AttachCommand<Unit, Unit>(
							"Back",
							b => b
								.Execute(async (_, ct) => await ServiceLocator
									.GetInstance<IViewActivitiesController>()
									.RestorePrevious(ct, windowId))
								.Error(async e => this.Log().Error("Back failed", e))
						)));

				// For example, a default window of 1 gives "MAIN WINDOW 1" for window 1 and
				// "WINDOW 3" for window 3. The ordinal-free string sort puts "WINDOW 10" before
				// "WINDOW 2".
				Title = (defaultWindowId == windowId ? "MAIN WINDOW " : "WINDOW ") + windowId.ToString(CultureInfo.InvariantCulture);
				_activities = activities.ToArray();
			}

			public string Title { get; }

			public IEnumerable<ActivityInstanceViewModel> Activities => _activities;
		}

		public class ActivityInstanceViewModel : ViewModelBase
		{
			public ActivityInstanceViewModel(IViewActivityInstance instance)
			{
				Instance = instance;

				// Stop, AbortContext and CompleteContext act on the instance or its context.
				// IsVisible and IsActive start false until the parent pushes values.
				Build(vmb => vmb
					.Properties(pb => pb

						.AttachCommand<Unit, Unit>("Stop", b => b
							.Execute(async (_, ct) => await instance.Stop(ct))
							.Error(async e => this.Log().Error("Stop failed", e)))

						.AttachCommand<Unit, Unit>("ForceStop", b => b
							.Execute(async (_, ct) => await ForceStop(ct))
							.Error(async e => this.Log().Error("ForceStop failed", e)))

						.AttachCommand<Unit, Unit>("AbortContext", b => b
							.Execute(async (_, ct) => await instance.Context.Abort(ct))
							.Error(async e => this.Log().Error("AbortContext failed", e)))

						.AttachCommand<Unit, Unit>("CompleteContext", b => b
							.Execute(async (_, ct) => await instance.Context.Complete(ct))
							.Error(async e => this.Log().Error("CompleteContext failed", e)))

						.Attach(IsVisible, () => false)
						.Attach(IsActive, () => false)

						.Attach(Layoutable, GetAndObserveLayoutable)
						.Attach(Layouted, () => instance.GetAndObserveView().Select(v => this.CreateItemViewModel(() => new LayoutedViewViewModel(v))))

					));
			}

			/// <summary>
			/// The cast throws InvalidCastException when the instance does not implement
			/// ILayoutable.
			/// </summary>
			private IObservable<object> GetAndObserveLayoutable()
			{
				return ((ILayoutable) Instance).GetAndObserveState()
					.Select(state => (object) state);
			}

			/// <summary>
			/// The cast to the concrete ViewActivityInstance is needed for the two-argument Stop;
			/// it throws for any other implementation.
			/// </summary>
			private async Task ForceStop(CancellationToken ct)
			{
				await ((ViewActivityInstance) Instance)
					.Stop(ct, true);
			}

			public IViewActivityInstance Instance { get; }

			public IDynamicProperty<bool> IsVisible => this.GetProperty<bool>();

			public IDynamicProperty<bool> IsActive => this.GetProperty<bool>();

			private IDynamicProperty<object> Layoutable => this.GetProperty<object>();

			private IDynamicProperty<LayoutedViewViewModel> Layouted => this.GetProperty<LayoutedViewViewModel>();
		}

		public class LayoutedViewViewModel : ViewModelBase
		{
			private readonly ILayoutedView _view;

			public LayoutedViewViewModel(ILayoutedView view)
			{
				_view = view;

				// A null view yields a single placeholder value on the default scheduler instead
				// of a state stream.
				Build(vmb => vmb
						.Properties(pb => pb
							.Attach("State", () => (
								_view?.GetAndObserveState().Select(state => state.ToString())
								?? Observable.Return("-- NO VIEW --", Schedulers.Default))))
				);
			}
		}
	}
}
