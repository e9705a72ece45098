using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Plugins
{
	/// <summary>
	/// Plugin which ensures that a "top activity" will always be the top of the stack. 
	/// </summary>
	public sealed class EnforceTop : ControllerPluginBase
	{
		private readonly bool _keepHomeActivity;

		/// <summary>
		/// Creates a new instance of this plugin.
		/// </summary>
		/// <param name="keepHomeActivity">
		/// Indicates if the plugin will "protect" the home activity if it's present in the stack.
		/// If false, the home activity will be removed with all the other activities (including the current one).
		/// </param>
		public EnforceTop(bool keepHomeActivity = true)
		{
			_keepHomeActivity = keepHomeActivity;
		}

		protected override async Task<IViewUpdate> OnUpdating(CancellationToken ct, IViewUpdate request, IViewActivityStack stack)
		{
			if (request.Instance?.Activity.IsTop() == true)
			{
				// Get all the activities which are not part of this update and which are not the
				// new activity to display.
				// We are NOT trying to hit a back yet (as [instance to remove] may already contain
				// some activities in view stack that are not [top] activities), we will do it later:
				// - if there is not remaining "non top activity" in the stack -> prepend with [instance to remove] with Back request (which will exit uno app).
				// - if there are some "non top activities" in the stack -> Back request (and keep the [instance to remove] to restore the top view stack).
				var toRemove = stack
					.Stack
					.Except(new[] { request.Instance })
					.Except(request.ToRemove)
					.Distinct()
					.ToArray();

				if (_keepHomeActivity)
				{
					// The home window is a special case. We always consider it as a top activity.
					// So let's exclude it from the activities to remove, this way the top window will stay behind the home window.
					toRemove = toRemove
						.Where(activity => !activity.Activity.IsHome())
						.ToArray();
				}

				var prepend = toRemove.Concat(request.ToRemove).Distinct();

				return request.WithToRemove(prepend.ToArray());
			}

			return request;
		}
	}
}
