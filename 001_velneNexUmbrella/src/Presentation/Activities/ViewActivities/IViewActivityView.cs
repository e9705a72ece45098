using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// Where the view of an activity instance is displayed.
	/// </summary>
	public interface IViewActivityView
	{
		/// <summary>
		/// Gets the identifier of the window of the view.
		/// </summary>
		int WindowId { get; }

		/// <summary>
		/// Gets the layouting infos of the view.
		/// </summary>
		LayoutingInfos LayoutingInfos { get; }

		/// <summary>
		/// Gets the dispatcher of the view.
		/// </summary>
		IScheduler Dispatcher { get; }
	}
}
