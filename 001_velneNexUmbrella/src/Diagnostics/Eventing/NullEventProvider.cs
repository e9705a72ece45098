/*
 * Event provider that always reports disabled and discards events, returning false from
 * WriteEvent. One instance is shared.
 */
namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public class NullEventProvider : IEventProvider
	{
		bool IEventProvider.IsEnabled { get; }

		bool IEventProvider.WriteEvent(EventDescriptor eventDescriptor, object[] data)
			=> false;

		public static IEventProvider Instance { get; } = new NullEventProvider();

		public NullEventProvider()
		{
		}
	}
}
