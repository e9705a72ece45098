/*
 * Tests the profiling scheduler wrapper and two reporters. A private Reporter records whatever the
 * wrappers report, so the first test can check the status of each item in the order the items
 * ended. The second test sends trace output to a StringWriter and reads the log level of each
 * entry from it. Both tests change process-wide state (ProfilingScheduler.IsProfilingActive, trace
 * listeners and the debugger logger level) and set it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using velneNex.Umbrella.Services.Concurrency.Profiling;
using Xunit;

namespace velneNex.Umbrella.Tests.Concurrency
{
	public class ProfilingTests
	{
		/// <summary>
		/// Keeps every reported item and step in arrival order, so the assertions can index them.
		/// </summary>
		private class Reporter : IProfilingReporter
		{
			public readonly List<ProfilingScheduledItem> Items = new List<ProfilingScheduledItem>();
			public readonly List<string> Steps = new List<string>();

			public void ItemCompleted(ProfilingScheduledItem item) => Items.Add(item);
			public void MarkStepCompleted(string name) => Steps.Add(name);
		}

		[Fact]
		public void Profile_reports_each_item_once_it_ends()
		{
			var reporter = new Reporter();
			var root = Scheduler.Immediate.Named("root");
			// While profiling is off, Profile returns the very scheduler it was called on.
			Assert.Same(root, root.Profile(reporter, "off"));

			ProfilingScheduler.IsProfilingActive = true;
			try
			{
				var profiled = root.Profile(reporter, "profiled");
				string context = null;
				// On the immediate scheduler the item runs inside Schedule, where
				// SchedulerContext.Current names the profiled scheduler. The item is reported as
				// Completed.
				profiled.Schedule(() => context = SchedulerContext.Current.ToString()).Dispose();
				// The exception leaves Schedule on the immediate scheduler, and the item is
				// reported as Faulted.
				Assert.Throws<InvalidOperationException>(() => profiled.Schedule(() => throw new InvalidOperationException()));

				var later = new Microsoft.Reactive.Testing.TestScheduler().Named("later").Profile(reporter, "later");
				// The TestScheduler is never started, so this item ends only when its handle is
				// disposed and is reported as Canceled.
				later.Schedule(() => { }).Dispose();

				Assert.Equal(new[] { ScheduledItemStatus.Completed, ScheduledItemStatus.Faulted, ScheduledItemStatus.Canceled }, reporter.Items.Select(i => i.Status));
				Assert.StartsWith("profiled", context);
				Assert.Contains("Completed", reporter.Items[0].ToString());
				Assert.Contains("InvalidOperationException", reporter.Items[1].ToString());

				// The composite forwards the call to each reporter it holds. Passing the same
				// reporter twice therefore records the step twice.
				new CompositeProfilingReporter(reporter, reporter).MarkStepCompleted("step");
				Assert.Equal(new[] { "step", "step" }, reporter.Steps);
			}
			finally
			{
				ProfilingScheduler.IsProfilingActive = false;
			}
		}

		[Fact]
		public void DebugOutputProfilingReporter_logs_by_duration()
		{
			var output = new StringWriter();
			var listener = new TextWriterTraceListener(output);
			Trace.Listeners.Add(listener);
			var logger = LogManager.Repository.Loggers.OfType<DebuggerLogger>().Single();
			logger.LogLevel = LogLevel.Debug;
			// Lowering the debugger logger to Debug and then calling RefreshLogLevel lets the
			// reporter's entries reach the trace listener.
			LogManager.RefreshLogLevel();
			try
			{
				var reporter = new DebugOutputProfilingReporter(Scheduler.Immediate, TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(250));
				var scheduler = Scheduler.Immediate.Named("logged");
				// With thresholds of 50 and 250 ms: 0 ms stays under 50 and logs INFO, 120 ms lies
				// between the two and logs WARN, and 400 ms passes 250 and logs ERROR.
				foreach (var milliseconds in new[] { 0, 120, 400 })
				{
					var item = new ProfilingScheduledItem(reporter, null, scheduler, DateTimeOffset.UtcNow);
					// ReportBegin and ReportEndNormally bracket the sleep, which is the duration
					// the reporter grades.
					item.ReportBegin();
					System.Threading.Thread.Sleep(milliseconds);
					item.ReportEndNormally();
				}

				listener.Flush();
				// The pattern pairs each level tag with the line that follows it, which starts
				// with "PR: " and the scheduler name. Only this test's entries are counted.
				var levels = System.Text.RegularExpressions.Regex.Matches(output.ToString(), @"\[(INFO|WARN|ERROR)\]\r?\nPR: logged").Select(m => m.Groups[1].Value).ToArray();
				Assert.Equal(new[] { "INFO", "WARN", "ERROR" }, levels);
			}
			finally
			{
				logger.LogLevel = LogLevel.Error;
				Trace.Listeners.Remove(listener);
			}
		}
	}
}
