using System;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Views.Services.ViewPresenters;

namespace velneNex.Umbrella.Views.Activities
{
	/// <summary>
	/// The identifier of the view of an activity instance, ordered by the time the instance was last requested.
	/// </summary>
	internal class InstanceViewId : IViewId
	{
		public InstanceViewId(Guid id, ViewActivityInfos activityInfos, DateTimeOffset requestedTime)
		{
			Value = "{0} ({1})".InvariantCultureFormat(activityInfos.Activity.Name, id);
			LastRequestedTime = requestedTime;
		}

		public string Value { get; }

		/// <summary>
		/// Gets or sets the time the instance was last requested.
		/// </summary>
		public DateTimeOffset LastRequestedTime { get; set; }

		public int CompareTo(IViewId other)
			=> LastRequestedTime.CompareTo((other as InstanceViewId)?.LastRequestedTime ?? DateTimeOffset.MinValue);

		public override string ToString() => Value;
	}
}
