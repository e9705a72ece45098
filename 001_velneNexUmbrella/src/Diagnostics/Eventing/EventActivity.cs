/*
 * Holds an immutable activity identifier that is set at construction.
 */
namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public class EventActivity
	{
		public EventActivity(long activityId)
		{
			Id = activityId;
		}

		public long Id { get; }
	}
}
