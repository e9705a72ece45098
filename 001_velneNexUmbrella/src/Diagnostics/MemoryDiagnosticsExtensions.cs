/*
 * Helpers to record objects in a memory tracker as weak references with tags, and to summarize the
 * ones still alive, grouped by tag or by runtime type after forcing a full garbage collection.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using velneNex.Umbrella.Extensions;

	public static class MemoryDiagnosticsExtensions
	{
		public static IEnumerable<TrackedInstanceGrouping> GetAliveInstancesSummaryByTag(this IMemoryTracker memoryTracker)
		{
			var aliveInstances = memoryTracker.GetAliveInstances();

			// Instances A {x, y} and B {x} give groups x with 2 and y with 1; an instance with
			// several tags counts in each, and untagged ones in none.
			return aliveInstances.SelectMany(instance => instance.Tags).Distinct().Select(tag => new TrackedInstanceGrouping(tag, aliveInstances.Where(x => x.Tags.Contains(tag))));
		}

		public static IEnumerable<TrackedInstanceGrouping> GetAliveInstancesSummaryByType(this IMemoryTracker memoryTracker)
		{
			var aliveInstances = memoryTracker.GetAliveInstances();

			return aliveInstances.Select(instance => instance.Instance.Target?.GetType()).Where(type => type != null).Distinct().Select(type => new TrackedInstanceGrouping(type.FullName, aliveInstances.Where(x => x.Instance.Target?.GetType() == type)));
		}

		public static IEnumerable<TrackedInstance> GetAliveInstances(this IMemoryTracker memoryTracker)
		{
			// Collecting, waiting for finalizers and collecting again also frees objects that were
			// only kept alive by pending finalization.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();

			// The filter is lazy, so IsAlive is checked each time the result is enumerated.
			return memoryTracker.GetTrackedInstances().Where(x => x.Instance.IsAlive);
		}

		public static void TrackInstance(this IMemoryTracker memoryTracker, object instance)
		{
			memoryTracker.TrackInstance(new TrackedInstance(new WeakReference(instance), new string[0]));
		}

		public static void TrackInstance(this IMemoryTracker memoryTracker, object instance, string tag)
		{
			memoryTracker.TrackInstance(new TrackedInstance(new WeakReference(instance), new[] { tag }));
		}

		public static void TrackInstance(this IMemoryTracker memoryTracker, object instance, string tag1, string tag2)
		{
			memoryTracker.TrackInstance(new TrackedInstance(new WeakReference(instance), new[] { tag1, tag2 }));
		}

		public static void TrackInstance(this IMemoryTracker memoryTracker, object instance, string tag1, string tag2, string tag3)
		{
			memoryTracker.TrackInstance(new TrackedInstance(new WeakReference(instance), new[] { tag1, tag2, tag3 }));
		}
	}
}
