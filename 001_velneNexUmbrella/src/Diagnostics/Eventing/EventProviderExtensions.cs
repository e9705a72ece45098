using System;
using System.Threading;

namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public static class EventProviderExtensions
	{
		private static long _lastActivityId;

		/// <summary>
		/// Writes the start event of a new activity now, and its stop event when the returned value is disposed.
		/// </summary>
		public static bool WriteEvent(this IEventProvider provider, int eventId, params object[] data)
		{
			return provider.WriteEvent(new EventDescriptor(eventId), data);
		}

		public static IDisposable WriteEventActivity(this IEventProvider provider, int startEventId, int stopEventId, params object[] data)
		{
			var activityId = Interlocked.Increment(ref _lastActivityId);
			provider.WriteEvent(new EventDescriptor(startEventId, opcode: EventOpcode.Start, activityId: activityId), data);
			return new DisposableAction(() => provider.WriteEvent(new EventDescriptor(stopEventId, opcode: EventOpcode.Stop, activityId: activityId), data));
		}
	}
}
