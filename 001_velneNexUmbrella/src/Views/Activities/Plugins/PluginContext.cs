/*
 * Gives controller plugins their owning controller and turns an activity into a view update by
 * launching it by name through the controller's activities manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Plugins
{
	internal class PluginContext : IControllerPluginContext
	{
		private readonly ViewActivitiesController _controller;

		public PluginContext(ViewActivitiesController controller)
		{
			_controller = controller;
		}

		public IViewActivitiesController Controller => _controller;

		public async Task<IViewUpdate> Start(CancellationToken ct, IViewActivity activity)
			=> await _controller.ActivitiesManager.Launch(ct, new ViewActivityRequest(activity.Name));
	}
}
