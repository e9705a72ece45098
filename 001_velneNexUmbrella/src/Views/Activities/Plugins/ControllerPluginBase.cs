using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Plugins
{
	/// <inheritdoc />
	/// <summary>
	/// A base class that handles some basic logic for plugins.
	/// </summary>
	public class ControllerPluginBase : IControllerPlugin
	{
		protected IControllerPluginContext Context { get; private set; }
		protected IViewActivitiesController Controller => Context?.Controller;

		IDisposable IControllerPlugin.Attach(IControllerPluginContext manager)
		{
			Context = manager;
			return OnAttached();
		}

		/// <summary>
		/// Invoked when this instance is attached to a controller (may occurs multiple times).
		/// </summary>
		/// <returns>A disposable isntance that will be invoked when this instance is detached from the controller (may occurs multiple times).</returns>
		protected virtual IDisposable OnAttached()
			=> Disposable.Empty;

		Task<IViewUpdate> IControllerPlugin.OnUpdating(CancellationToken ct, IViewUpdate request, IViewActivityStack stack)
			=> OnUpdating(ct, request, stack);

		/// <summary>
		/// Invoked just before the given request will be used to update the view.
		/// </summary>
		/// <param name="ct">Cancellation of the navigation</param>
		/// <param name="request">The current navigation request.</param>
		/// <param name="stack">The current stack state.</param>
		/// <returns>A task which an updated navigation request that should be used instead of the original one.</returns>
		protected virtual async Task<IViewUpdate> OnUpdating(CancellationToken ct, IViewUpdate request, IViewActivityStack stack)
			=> request;

		Task IControllerPlugin.OnUpdated(CancellationToken ct, IViewActivityInstance[] removedFromView, IViewActivityStack stack)
			=> OnUpdated(ct, removedFromView, stack);

		/// <summary>
		/// Invoked just after the view has been updated.
		/// </summary>
		/// <param name="ct">Cancellation of the navigation</param>
		/// <param name="removedFromView">The activities that have been removed from view during the navigation.</param>
		/// <param name="stack">The neew stack state.</param>
		/// <returns></returns>
		protected virtual async Task OnUpdated(CancellationToken ct, IViewActivityInstance[] removedFromView, IViewActivityStack stack)
		{
			// Nothing to do
		}
	}
}
