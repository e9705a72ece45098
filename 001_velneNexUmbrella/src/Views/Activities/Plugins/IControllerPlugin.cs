/*
 * Hooks into a view-activities controller: Attach returns a handle for detaching, OnUpdating may
 * replace an update request before it applies, OnUpdated runs after the removed activity instances
 * leave the view.
 */
using System.Threading.Tasks;

namespace velneNex.Umbrella.Views.Activities.Plugins
{
	using velneNex.Umbrella.Presentation.Activities.ViewActivities;
	using System;
	using System.Threading;

	public interface IControllerPlugin
	{
		IDisposable Attach(IControllerPluginContext context);

		Task<IViewUpdate> OnUpdating(CancellationToken ct, IViewUpdate request, IViewActivityStack stack);

		Task OnUpdated(CancellationToken ct, IViewActivityInstance[] removedFromView, IViewActivityStack stack);
	}
}
