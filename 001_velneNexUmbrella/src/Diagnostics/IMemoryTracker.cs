using System.Collections.Generic;

namespace velneNex.Umbrella.Diagnostics
{
	/// <summary>
	/// Keeps weak references to the instances it is given, to tell later which are still alive.
	/// </summary>
	public interface IMemoryTracker : IExtension<IDiagnosticsRuntime>
	{
		void TrackInstance(TrackedInstance instance);

		IEnumerable<TrackedInstance> GetTrackedInstances();
	}
}
