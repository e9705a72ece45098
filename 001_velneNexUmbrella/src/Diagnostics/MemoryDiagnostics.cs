/*
 * Exposes a process-wide memory tracker resolved through the IDiagnosticsConfiguration from the
 * service locator and cached in a static field.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using velneNex.Umbrella.Extensibility;
	using Microsoft.Practices.ServiceLocation;

	public static class MemoryDiagnostics
	{
		private static IMemoryTracker _singletonInstanceTracker;

		public static IMemoryTracker InstanceTracker
		{
			get
			{
				// Needs ServiceLocator.Current set up with an IDiagnosticsConfiguration before the
				// first read.
				return Lazy.Get(ref _singletonInstanceTracker, () => ServiceLocator.Current.GetInstance<IDiagnosticsConfiguration>().Extensions.FindOrCreateExtension<IMemoryTracker>(() => new DummyMemoryTracker()));
			}
		}
	}
}
