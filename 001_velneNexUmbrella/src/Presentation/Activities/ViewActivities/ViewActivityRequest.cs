using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A request to start a view activity.
	/// </summary>
	public class ViewActivityRequest
	{
		public ViewActivityRequest(string activity, IEnumerable<KeyValuePair<string, object>> parameters = null)
		{
			Activity = activity;
			Parameters = parameters;
		}

		/// <summary>
		/// Gets the name of the activity to start.
		/// </summary>
		public string Activity { get; }

		/// <summary>
		/// Gets the parameters of the activity (may be null).
		/// </summary>
		public IEnumerable<KeyValuePair<string, object>> Parameters { get; }
	}
}
