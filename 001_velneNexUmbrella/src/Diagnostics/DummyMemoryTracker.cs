/*
 * No-op memory tracker: tracked instances are discarded and applying it does nothing.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System.Collections.Generic;
	using velneNex.Umbrella.Extensibility;

	public class DummyMemoryTracker : IMemoryTracker
	{
		public void TrackInstance(TrackedInstance instance)
		{
		}

		public IEnumerable<TrackedInstance> GetTrackedInstances()
		{
			// Always empty, so alive-object reports list no groups.
			return new TrackedInstance[0];
		}

		public void ApplyTo(IDiagnosticsRuntime target)
		{
		}

		public void ApplyTo(object target)
		{
		}
	}
}
