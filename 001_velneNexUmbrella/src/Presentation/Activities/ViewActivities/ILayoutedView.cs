using System;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A view of an activity instance which has been layouted.
	/// </summary>
	public interface ILayoutedView
	{
		/// <summary>
		/// Gets the current state of the view, and observes its changes.
		/// </summary>
		IObservable<LayoutedState> GetAndObserveState();
	}
}
