using System;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A running instance of a view activity.
	/// </summary>
	public interface IViewActivityInstance
	{
		/// <summary>
		/// Gets the activity of this instance.
		/// </summary>
		IViewActivity Activity { get; }

		/// <summary>
		/// Gets the view of this instance (null until its first view is created).
		/// </summary>
		IViewActivityView View { get; }

		/// <summary>
		/// Gets the instance of the group in which this instance runs.
		/// </summary>
		IViewActivitiesGroupInstance Context { get; }

		/// <summary>
		/// Gets the current layouted view, and observes its changes.
		/// </summary>
		IObservable<ILayoutedView> GetAndObserveView();

		/// <summary>
		/// Stops this instance.
		/// </summary>
		Task Stop(CancellationToken ct);

		/// <summary>
		/// Gets the view model of this instance.
		/// </summary>
		Task<ViewModelBase> GetViewModel(CancellationToken ct);
	}
}
