/*
 * Gives a plugin the controller it is attached to and a way to start an activity, producing a view
 * update.
 */
using System.Threading.Tasks;

namespace velneNex.Umbrella.Views.Activities.Plugins
{
	using Layouting;
	using velneNex.Umbrella.Presentation.Activities.ViewActivities;
	using System.Threading;
	using Windows.Foundation.Collections;

	public interface IControllerPluginContext
	{
		IViewActivitiesController Controller { get; }

		Task<IViewUpdate> Start(CancellationToken ct, IViewActivity activity);
	}
}
