/*
 * Immutable description of an event: its id, version, channel, level, opcode, task, keywords and
 * activity ids. Every field except the id has a default.
 */
namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public class EventDescriptor
	{
		public EventDescriptor(
			int eventId,
			int? task = null,
			EventOpcode opcode = EventOpcode.Info,
			byte channel = 0,
			byte level = 0,
			long keywords = 0,
			byte version = 1,
			long activityId = 0,
			long relatedActivityId = 0)
		{
			EventId = eventId;
			Version = version;
			Channel = channel;
			Level = level;
			Opcode = opcode;
			// Without a task, the task number equals the event id, so new EventDescriptor(7) has
			// Task 7.
			Task = task ?? EventId;
			Keywords = keywords;
			ActivityId = activityId;
			RelatedActivityId = relatedActivityId;
		}

		public int EventId { get; }
		private readonly byte Version;
		private readonly byte Channel;
		private readonly byte Level;
		private readonly EventOpcode Opcode;
		private readonly int Task;
		private readonly long Keywords;
		private readonly long ActivityId;
		private readonly long RelatedActivityId;
	}
}
