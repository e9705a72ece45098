using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
	/// <summary>
	/// A step which runs, in order with the others, before an activity starts.
	/// </summary>
	public interface IActivityPrerequisite
	{
		/// <summary>
		/// Runs this step; Aborted stops the launch of the activity.
		/// </summary>
		Task<PrerequisiteResult> Invoke(CancellationToken ct, ActivityLaunchingContext context);
	}
}
