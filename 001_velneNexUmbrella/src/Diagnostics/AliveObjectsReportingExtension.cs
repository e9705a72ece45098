/*
 * Diagnostics extension that, once applied, logs a warning-level report of alive tracked objects
 * at a fixed interval on a background scheduler. Each tick groups the instances of
 * MemoryDiagnostics.InstanceTracker with the supplied selector and logs one count-and-name line
 * per group between two separator lines.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using velneNex.Umbrella.Extensibility;
	using velneNex.Umbrella.Logging;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
		
	public class AliveObjectsReportingExtension : IExtension<IDiagnosticsRuntime>
	{
		private IScheduler _backgroundScheduler;
		private Func<IMemoryTracker, IEnumerable<TrackedInstanceGrouping>> _groupingSelector;
		private TimeSpan _dumpFrequency;

		public AliveObjectsReportingExtension(IScheduler backgroundScheduler, TimeSpan dumpFrequency, Func<IMemoryTracker, IEnumerable<TrackedInstanceGrouping>> groupingSelector)
		{
			_backgroundScheduler = backgroundScheduler;
			_dumpFrequency = dumpFrequency;
			_groupingSelector = groupingSelector;
		}

		public void ApplyTo(IDiagnosticsRuntime diagnostics)
		{
			var log = LogManager.GetLogger(typeof (AliveObjectsReportingExtension));

			Observable.Interval(_dumpFrequency, _backgroundScheduler).Subscribe(_ =>
			{
				// The tracker comes from MemoryDiagnostics, not from the runtime passed to
				// ApplyTo.
				var grouping = _groupingSelector.Invoke(MemoryDiagnostics.InstanceTracker);

				log.Warn("------------- ALIVE OBJECTS -------------");
				foreach (var group in grouping)
				{
					log.Warn(group.Instances.Count() + ": " + group.GroupName);
				}
				log.Warn("-----------------------------------------");
			}, exc => log.Error("Timer for alive objects reporting", exc));
		}

		/// <summary>
		/// A target that is not an IDiagnosticsRuntime makes the cast throw.
		/// </summary>
		void IExtension.ApplyTo(object target)
		{
			this.ApplyTo((IDiagnosticsRuntime)target);
		}
	}
}
