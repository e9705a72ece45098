using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Plugins
{
	/// <summary>
	/// Plugin to ensure that the stack contains the home activity.
	/// If the stack is empty, it will prepend the start request with the home activity.
	/// </summary>
	public sealed class EnforceHome : ControllerPluginBase
	{
		protected override async Task<IViewUpdate> OnUpdating(CancellationToken ct, IViewUpdate request, IViewActivityStack stack)
		{
			if (request.Instance == null && stack.Stack.Except(request.ToRemove).None())
			{
				var requestWithHome = await Context.Start(ct, Controller.ActivityRegistry.GetHomeActivity().Activity);
				return requestWithHome.Merge(request);
			}

			return request;
		}
	}
}
