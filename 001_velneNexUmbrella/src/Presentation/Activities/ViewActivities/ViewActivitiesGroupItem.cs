/*
 * Pairs a view activity with its depth in a group; the depth stays settable while the activity is
 * fixed.
 */
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public class ViewActivitiesGroupItem
	{
		public ViewActivitiesGroupItem(IViewActivity activity, int depth)
		{
			Activity = activity;
			Depth = depth;
		}

		public int Depth { get; set; }

		public IViewActivity Activity { get; }
	}
}
