using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A group of view activities (e.g. a flow) which decides which of its instances stay valid.
	/// </summary>
	public interface IViewActivitiesGroup : IActivitiesGroup
	{
		/// <summary>
		/// Gets how many instances of this group may run.
		/// </summary>
		GroupMultiplicity Multiplicity { get; }

		/// <summary>
		/// Gets the activities of this group.
		/// </summary>
		IEnumerable<ViewActivitiesGroupItem> Activities { get; }

		/// <summary>
		/// Validates an instance which is being launched against the running activities of the group.
		/// </summary>
		Task<InstanceValidationResult> ValidateInstance(
			CancellationToken ct,
			ViewActivityRequest request,
			IViewActivityInstance instance,
			InstanceLaunchMode launchMode,
			IEnumerable<IViewActivityInstance> runningActivities);

		/// <summary>
		/// Completes the build of the view model of an activity of this group.
		/// </summary>
		void Build(IViewModelBuilder builder, ActivityInstance instance);
	}
}
