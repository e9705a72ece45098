using System;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// Manages the view activities which compose the UI of an application.
	/// </summary>
	public interface IViewActivitiesController
	{
		/// <summary>
		/// Gets the repository of the available view activities.
		/// </summary>
		IViewActivityRegistry ActivityRegistry { get; }

		/// <summary>
		/// Gets the current stack, and observes its updates.
		/// </summary>
		IObservable<IViewActivityStack> GetAndObserveStack(int throttling = 200);

		/// <summary>
		/// Starts an activity.
		/// </summary>
		Task<IViewActivityInstance> Start(CancellationToken ct, ViewActivityRequest request);

		/// <summary>
		/// Hides the current views to restore the previous ones.
		/// </summary>
		Task RestorePrevious(CancellationToken ct, int? windowId = null);
	}
}
