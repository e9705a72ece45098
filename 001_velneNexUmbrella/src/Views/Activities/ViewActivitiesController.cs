using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Activities.Layouting;
using velneNex.Umbrella.Views.Activities.Plugins;

namespace velneNex.Umbrella.Views.Activities
{
	/// <summary>
	/// ViewActivities controller.
	/// Responsible to manage the views that composes the UI of an application.
	/// </summary>
	public class ViewActivitiesController : IViewActivitiesController, IDisposable
	{
		private readonly IScheduler _backgroundScheduler;

		private readonly CancellationDisposable _localCancellation = new CancellationDisposable();
		private readonly IList<IControllerPlugin> _plugins = new List<IControllerPlugin>();
		private readonly CompositeDisposable _pluginSubscriptions = new CompositeDisposable();
		private readonly IControllerPluginContext _pluginContext;
		private ImmutableList<IViewActivityInstance> _pendingRemovals = ImmutableList<IViewActivityInstance>.Empty;

		/// <summary>
		/// This is the repository of available view activities.
		/// You must register your own activities using this repository.
		/// </summary>
		public IViewActivityRegistry ActivityRegistry { get; }
		internal ILayoutRegistry LayoutRegistry { get; }
		internal ViewActivitiesManager ActivitiesManager { get; }
		internal LayoutsManager LayoutsManager { get; }
		internal IViewProvider ViewProvider { get; }


		public ViewActivitiesController(
			IViewActivityRegistry activityRegistry,
			IActivityLauncher launcher, // LAUNCH ACTIONS /!\ Android only
			IViewModelFactory factory, // CREATE VMs
			IViewProvider viewProvider,
			ILayoutRegistry layoutRegistry,
			IScheduler backgroundScheduler,
			bool useDefaultPlugins = true)
		{
			launcher.NotNull(nameof(launcher));

			_backgroundScheduler = backgroundScheduler.NotNull(nameof(backgroundScheduler));

			ActivityRegistry = activityRegistry.NotNull(nameof(activityRegistry));
			LayoutRegistry = layoutRegistry.NotNull(nameof(layoutRegistry));
			ViewProvider = viewProvider.NotNull(nameof(viewProvider));

			LayoutsManager = new LayoutsManager(this, backgroundScheduler);
			ActivitiesManager = new ViewActivitiesManager(this, launcher, factory, backgroundScheduler);

			_pluginContext = new PluginContext(this);

			if (useDefaultPlugins)
			{
				this.AddPlugins(DefaultPlugins);
			}
		}

		#region Views direct access

		/// <summary>
		/// Get the current stack, and observe stack update after.
		/// ** MUST BE CALLED ON THE UI THREAD **
		/// </summary>
		/// <returns></returns>
		public IObservable<IViewActivityStack> GetAndObserveStack(int throttling = 200) // Throttling has been arbitrary set to 200 ms, must be adjusted depending on the app usage
		{
			if (throttling <= 0)
			{
				// Update rate is high, for instance when launching a lot of activities using Observable.Merge.
				// This is useful to be sure that Home is displayed below all other activities, but can slow the loading of the application.
				return LayoutsManager.GetAndObserveStack();
			}
			else
			{
				// I use Throttle because in some cases update chains could be calling intemediate states.
				// Then, the observable changes an emit that could be unuseful for some other observers.
				return LayoutsManager.GetAndObserveStack()
					.Throttle(TimeSpan.FromMilliseconds(throttling), _backgroundScheduler);
			}
		}

		#endregion

		#region Activities methods

		/// <summary>
		/// Start a new activity.
		/// </summary>
		/// <param name="ct"></param>
		/// <param name="request"></param>
		/// <returns></returns>
		public async Task<IViewActivityInstance> Start(CancellationToken ct, ViewActivityRequest request)
		{
			var initialUpdate = await ActivitiesManager.Launch(ct, request);

			if (initialUpdate == null)
			{
				return new AbortedViewActivityInstance(ActivityRegistry.FindActivity(request.Activity).Activity);
			}

			var result = await Update(ct, initialUpdate);

			return result.Instance;
		}

		public async Task RestorePrevious(CancellationToken ct, int? windowId = null)
		{
			await LayoutsManager.HideCurrentViews(ct, windowId);
		}

		/// <summary>
		/// Add a plugin to this controller.
		/// </summary>
		/// <param name="plugin"></param>
		/// <returns></returns>
		public ViewActivitiesController AddPlugin(IControllerPlugin plugin)
		{
			_plugins.Add(plugin);
			_pluginSubscriptions.Add(plugin.Attach(_pluginContext));
			return this;
		}

		#endregion

		#region Backstack and active (home, top) methods

		internal async Task Update(
			CancellationToken ct,
			ViewActivityInstance instance,
			IViewActivity[] additionals,
			ViewActivityInstance[] toRemove)
			=> await Update(ct, new ViewUpdate(instance, additionals, toRemove));

		#endregion

		/// <summary>
		/// /!\ This method MUST be called on the UI thread /!\
		/// </summary>
		/// <param name="ct"></param>
		/// <param name="request"></param>
		/// <returns></returns>
		private async Task<IViewUpdate> Update(
			CancellationToken ct,
			IViewUpdate request)
		{
			// Hook the request's token to this local composite disposable
			// to allow cancellation of the full controller when disposed.
			using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(ct, _localCancellation.Token);
			ct = linkedCancellation.Token;

			// Always add current to pending remove to be backward compatible with plugins done before the single purpose of plugins
			Funcs.TransactionalUpdate(
				ref _pendingRemovals,
				pendingRemovals => pendingRemovals.AddRange(request.ToRemove));

			request = request.WithToRemove(_pendingRemovals.ToArray());

			var stack = await GetAndObserveStack(0).FirstAsync(ct); // We want a stack that has been parsed by the views, especially to be sure that _pendingRemovals has been resolved
			var plugins = _plugins.ToArray(); // We might enumerate on the main thread

			foreach (var plugin in plugins)
			{
				var updatedRequest = await plugin.OnUpdating(ct, request, stack);
				var invalidRemovals = request.ToRemove.Where(a => !updatedRequest.ToRemove.Contains(a)).ToArray();

				if(invalidRemovals.Any())
				{
					this.Log().ErrorFormat("Plugin {0} tried to not remove some activties. A plugin MUST NOT DO THAT. If you want to keep an activity, you should restart it instead.", plugin.GetType().Name);
					request = updatedRequest.WithToRemove(updatedRequest.ToRemove.Concat(invalidRemovals).ToArray());
				}
				else
				{
					request = updatedRequest;
				}
			}

			var removed = (request.ToRemove?.Cast<ViewActivityInstance>().ToArray() ?? new ViewActivityInstance[0]);
			
			await LayoutsManager.Update(ct, (ViewActivityInstance)request.Instance, request.Additionals, removed);

			Funcs.TransactionalUpdate(ref _pendingRemovals, requests => requests.RemoveRange(removed));

			stack = await GetAndObserveStack(0).FirstAsync(ct);
			foreach (var plugin in plugins)
			{
				await plugin.OnUpdated(ct, request.ToRemove, stack);
			}

			await Task.WhenAll(removed.Select(a =>
				a.Stop(_localCancellation.Token, force: true)
			));
			DisposableExtensions.DisposeAllOrLog(removed, "Failed to dispose an instance"); // force dispose

			return request;
		}

		#region IDisposable Support

		public void Dispose()
		{
			_localCancellation.Dispose();
			_pluginSubscriptions.Dispose();

			LayoutsManager.Dispose();
			ActivitiesManager.Dispose();
		}

		#endregion

		#region Routing logic

		public static readonly IDictionary<Type, Func<IControllerPlugin>> DefaultPlugins = new Dictionary<Type, Func<IControllerPlugin>>
		{
			{typeof(EnforceHome), () => new EnforceHome()},
			{typeof(EnforceTop), () => new EnforceTop(true)},
		};

		#endregion
	}
}
