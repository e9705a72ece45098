/*
 * Plain data: an activity name, a score, a maximum alive count and a ulong per reached activity.
 */
using System.Collections.Generic;

namespace velneNex.Umbrella.Views.Activities.ViewPooling
{
	public class ActivityData
	{
		public ulong Score { get; set; }
		public string Activity { get; set; }
		public int MaxAliveCount { get; set; }

		public IDictionary<string, ulong> ReachedActivities { get; set; }
	}
}
