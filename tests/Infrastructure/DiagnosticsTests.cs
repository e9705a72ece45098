/*
 * Tests the memory instance tracker and MovingAverage. The tracker test enables tracking through a
 * DiagnosticsConfiguration published in the test context. It reads the alive instances directly
 * and through the trace output of a periodic report driven by a TestScheduler. It changes the
 * debugger logger level and the trace listeners and sets them back in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Microsoft.Reactive.Testing;
using velneNex.Umbrella.Diagnostics;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using Xunit;

namespace velneNex.Umbrella.Tests.Infrastructure
{
	public class DiagnosticsTests
	{
		private class Tracked
		{
		}

		[Fact]
		public void Tracked_instances_are_counted_while_alive_and_reported()
		{
			TestApp.Setup();
			var configuration = new DiagnosticsConfiguration();
			TestApp.Context.Publish<IDiagnosticsConfiguration>(configuration);
			configuration.EnableMemoryInstanceTracking(true);
			var tracker = MemoryDiagnostics.InstanceTracker;
			Assert.IsType<MemoryTracker>(tracker);

			var kept = new Tracked();
			tracker.TrackInstance(kept, "kept");
			// Tracking the same object again adds no entry: the type summary below holds one
			// instance.
			tracker.TrackInstance(kept, "again");
			// The object is reachable only inside the delegate, and the test expects it missing
			// from the alive instances.
			new Action(() => tracker.TrackInstance(new Tracked(), "dropped"))();

			var summary = tracker.GetAliveInstancesSummaryByType().Single(g => g.GroupName == typeof(Tracked).FullName);
			Assert.Single(summary.Instances);
			Assert.Equal(new[] { "kept" }, tracker.GetAliveInstancesSummaryByTag().Where(g => g.GroupName == "kept" || g.GroupName == "dropped").Select(g => g.GroupName));

			var output = new StringWriter();
			var listener = new TextWriterTraceListener(output);
			Trace.Listeners.Add(listener);
			var debugger = LogManager.Repository.Loggers.OfType<DebuggerLogger>().Single();
			debugger.LogLevel = LogLevel.Debug;
			LogManager.RefreshLogLevel();
			try
			{
				var scheduler = new TestScheduler();
				// A report is due every second on the test scheduler. Advancing one second
				// triggers it, and its line shows the count and the type name.
				configuration.EnableAliveObjectsReporting(true, scheduler, TimeSpan.FromSeconds(1), t => t.GetAliveInstancesSummaryByType());
				scheduler.AdvanceBy(TimeSpan.FromSeconds(1).Ticks);
				listener.Flush();
				Assert.Contains("1: " + typeof(Tracked).FullName, output.ToString());
			}
			finally
			{
				debugger.LogLevel = LogLevel.Error;
				Trace.Listeners.Remove(listener);
			}
			// KeepAlive keeps kept reachable up to here, so it stays alive through every check
			// above.
			GC.KeepAlive(kept);
		}

		[Fact]
		public void MovingAverage_of_a_constant_reading_is_that_constant()
		{
			var scheduler = new TestScheduler();
			var readings = 0;
			var average = new MovingAverage(scheduler, () => { readings++; return 10; }, 250, true, 1000, 2000);
			// Replay with Connect captures every stat from the start, so all of them can be read
			// after disposal.
			var stats = average.RunningStats.Replay();
			stats.Connect();

			scheduler.AdvanceBy(TimeSpan.FromSeconds(5).Ticks);
			// Disposing ends the stats stream, so ToEnumerable completes.
			average.Dispose();

			var all = stats.ToEnumerable().ToArray();
			// A constant reading of 10 makes every stat hold three values of 10. Over 5 s of
			// virtual time the test expects 20 stats and 21 readings.
			Assert.Equal(20, all.Length);
			Assert.All(all, s => Assert.Equal(new double[] { 10, 10, 10 }, s));
			Assert.Equal(21, readings);
		}
	}
}
