/*
 * Switches on diagnostics features by adding extensions to a configuration; passing false to
 * either method throws NotSupportedException.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using velneNex.Umbrella.Extensibility;
	using System.Reactive.Concurrency;

	public static class IDiagnosticsConfigurationExtensions
	{
		public static void EnableMemoryInstanceTracking(this IDiagnosticsConfiguration configuration, bool enabled)
		{
			if (!enabled)
			{
				throw new NotSupportedException("Disabling this is not currently supported");
			}

			// MemoryDiagnostics.InstanceTracker asks the same manager for IMemoryTracker with a
			// DummyMemoryTracker factory, so the order of the two calls decides which factory is
			// offered first.
			configuration.Extensions.FindOrCreateExtension<IMemoryTracker>(() => new MemoryTracker());
		}

		public static void EnableAliveObjectsReporting(this IDiagnosticsConfiguration configuration, bool enabled, IScheduler backgroundScheduler, TimeSpan dumpFrequency, Func<IMemoryTracker, IEnumerable<TrackedInstanceGrouping>> groupingSelector)
		{
			if (!enabled)
			{
				throw new NotSupportedException("Disabling this feature is not supported");
			}

			configuration.Extensions.RegisterExtension(new AliveObjectsReportingExtension(backgroundScheduler, dumpFrequency, groupingSelector));
		}
	}
}
