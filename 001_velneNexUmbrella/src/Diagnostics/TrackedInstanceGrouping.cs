/*
 * Named group of tracked instances; Instances is stored as given, so a lazy query is re-evaluated
 * on each enumeration.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System.Collections.Generic;

	public class TrackedInstanceGrouping
	{
		public TrackedInstanceGrouping(string groupName, IEnumerable<TrackedInstance> instances)
		{
			GroupName = groupName;
			Instances = instances;
		}

		public string GroupName { get; private set; }

		public IEnumerable<TrackedInstance> Instances { get; private set; }
	}	
}
