using System;

namespace velneNex.Umbrella.Activities.ViewActivities
{
	/// <summary>
	/// The type of view which displays an activity.
	/// </summary>
	public class LayoutViewInfos
	{
		public LayoutViewInfos(string activity, Type view)
		{
			Activity = activity;
			View = view;
		}

		/// <summary>
		/// Gets the name of the activity.
		/// </summary>
		public string Activity { get; }

		/// <summary>
		/// Gets the type of the view.
		/// </summary>
		public Type View { get; }
	}
}
