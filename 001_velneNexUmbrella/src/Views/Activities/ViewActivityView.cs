/*
 * Immutable holder for the window id, dispatcher and layouting infos captured when an activity
 * instance creates its first view.
 */
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Views.Activities
{
	class ViewActivityView : IViewActivityView
	{
		public ViewActivityView(int windowId, IScheduler dispatcher, LayoutingInfos layoutingInfos)
		{
			this.WindowId = windowId;
			this.Dispatcher = dispatcher;
			this.LayoutingInfos = layoutingInfos;
		}

		public int WindowId { get; }
		public LayoutingInfos LayoutingInfos { get; }
		public IScheduler Dispatcher { get; }
	}
}
