/*
 * Performance counters and timings, kept only while enabled: each counter change and each
 * measure (a MeasureEntry) is written to the log at Debug.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Services.Diagnostics
{
	public static class Performance
	{
		/// <summary>
		/// Totals by counter name; a new counter starts at its first change, so a Decrement of an
		/// unseen counter logs -1.
		/// </summary>
		private static readonly ConcurrentDictionary<string, int> _counters = new ConcurrentDictionary<string, int>();
		private static readonly ILog _log = LogManager.GetLogger(typeof(Performance));

		/// <summary>
		/// Read on each call: changes made while it is off are not counted, and a Measure started
		/// while it was on still logs when disposed.
		/// </summary>
		public static bool IsEnabled { get; set; }

		public static void Increment(string counter)
		{
			Count(counter, 1);
		}

		public static void Decrement(string counter)
		{
			Count(counter, -1);
		}

		private static void Count(string counter, int change)
		{
			if (IsEnabled)
			{
				// For example, two Increment("x") calls log "x = 1" then "x = 2".
				_log.Debug("{0} = {1}".InvariantCultureFormat(counter, _counters.AddOrUpdate(counter, change, (_, value) => value + change)));
			}
		}

		/// <summary>
		/// Measures until the returned value is disposed.
		/// </summary>
		public static IDisposable Measure(string name)
		{
			if (!IsEnabled)
			{
				// While disabled nothing is timed and NullDisposable.Instance is returned.
				return NullDisposable.Instance;
			}

			// The thread id is that of the thread that starts the measure, not the one that
			// disposes it.
			var entry = new MeasureEntry { Name = name, StartTime = DateTime.Now, ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId };
			var watch = Stopwatch.StartNew();
			return new DisposableAction(() =>
			{
				entry.Duration = watch.Elapsed;
				// The "0.###" format rounds to three decimals: 1.23456 ms logs as 1.235.
				_log.Debug("{0} took {1:0.###} ms (thread {2})".InvariantCultureFormat(entry.Name, entry.Duration.Value.TotalMilliseconds, entry.ThreadId));
			});
		}

		public static void Measure(string name, Action action)
		{
			// Disposing through using logs the measure even when the action throws.
			using (Measure(name))
			{
				action();
			}
		}

		public static T Measure<T>(string name, Func<T> func)
		{
			using (Measure(name))
			{
				return func();
			}
		}
	}
}
