/*
 * Memory tracker that keeps tracked instances in a static list, so all MemoryTracker objects share
 * one set, guarded by a static lock.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System.Collections.Generic;
	using velneNex.Umbrella.Extensibility;
	using velneNex.Umbrella.Extensions;

	public class MemoryTracker : IMemoryTracker
	{
		static object _lock = new object();
		static List<TrackedInstance> _trackedObjects = new List<TrackedInstance>();

		public void TrackInstance(TrackedInstance instance)
		{
			lock (_lock)
			{
				// Skips an instance whose target is the same object as an already tracked one;
				// entries are never removed.
				if (_trackedObjects.None(x => x.Instance.Target == instance.Instance.Target))
				{
					_trackedObjects.Add(instance);
				}
			}
		}

		public IEnumerable<TrackedInstance> GetTrackedInstances()
		{
			lock (_lock)
			{
				return _trackedObjects.ToArray();
			}
		}

		public void ApplyTo(IDiagnosticsRuntime target)
		{
		}

		public void ApplyTo(object target)
		{
		}
	}
}
