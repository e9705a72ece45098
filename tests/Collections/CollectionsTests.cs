/*
 * Unit tests for the library's collection types: each fact builds one collection, runs it through
 * a short sequence of calls and asserts what it then holds. The cache test runs on a Reactive
 * TestScheduler, so time moves only when the test advances it and the timeout result does not
 * depend on the wall clock. The other facts check key snapshots and the dictionary's lock, the
 * size limit of a pool, deferred list creation with two-way conversion, and values attached to
 * each owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Reactive.Testing;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using Xunit;

namespace velneNex.Umbrella.Tests.Collections
{
	public class CollectionsTests
	{
		[Fact]
		public void CachedDictionary_drops_untouched_entries_after_their_timeout()
		{
			var scheduler = new TestScheduler();
			scheduler.AdvanceTo(TimeSpan.FromDays(1).Ticks);
			using (var cache = new CachedDictionary<string, int>(scheduler, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), 10))
			{
				cache.Add("touched", 1);
				cache.Add("untouched", 2);

				// Five one-second steps follow: "touched" is touched after each step, while
				// "untouched" sits unused for five simulated seconds, and the asserts expect only
				// the touched entry to remain.
				for (var second = 1; second <= 5; second++)
				{
					scheduler.AdvanceBy(TimeSpan.FromSeconds(1).Ticks);
					cache.Touch("touched");
				}

				Assert.Equal(new[] { "touched" }, cache.Keys);
				Assert.Throws<KeyNotFoundException>(() => cache["untouched"]);
			}
		}

		[Fact]
		public void SynchronizedDictionary_gives_snapshots_and_its_lock()
		{
			var dictionary = new SynchronizedDictionary<string, int> { { "a", 1 } };
			// Keys is read before "b" is added, and the assert below expects it to still hold only
			// "a", so Keys gives a copy and not a live view.
			var keys = dictionary.Keys;
			dictionary.Add("b", 2);

			Assert.Equal(new[] { "a" }, keys);
			// Read sees both entries, so the sum is 1 + 2 = 3.
			Assert.Equal(3, dictionary.Lock.Read(d => d.Values.Sum()));
			Assert.Equal(new[] { "a", "b" }, dictionary.Select(p => p.Key).OrderBy(k => k));

			dictionary.Lock.Write(d => d.FindOrCreate("c", () => 3));
			Assert.Equal(3, dictionary["c"]);
		}

		[Fact]
		public void ObjectPool_gives_back_a_released_element_until_it_is_full()
		{
			var built = 0;
			var released = new List<object>();
			var pool = new ObjectPool<object>(() => { built++; return new object(); }, maxElements: 1);

			var first = pool.GetElement(released.Add);
			var second = pool.GetElement();
			var firstElement = first.Element;
			first.Dispose();
			second.Dispose();

			// With maxElements 1 and both elements out at once, the factory runs twice. After both
			// are disposed the pool keeps only the first, so the next GetElement returns it and
			// built stays 2. The release callback passed with the first request sees that element
			// exactly once.
			Assert.Same(firstElement, pool.GetElement().Element);
			Assert.Equal(2, built);
			Assert.Equal(new[] { firstElement }, released);
			Assert.Throws<ArgumentNullException>(() => new ObjectPool<object>(null));
		}

		[Fact]
		public void LazyList_and_ListAdapter_convert_both_ways()
		{
			Assert.Equal(2, new LazyList<int>(() => new List<int> { 1, 2 })[1]);
			var created = 0;
			var lazy = new LazyList<int>(() => { created++; return new List<int> { 1, 2 }; });
			// The factory has not run yet; the count of 1 at the end shows it ran once for all the
			// reads and writes made through the adapter.
			Assert.Equal(0, created);

			var adapted = lazy.Adapt<int, string>(s => int.Parse(s), i => i.ToString());
			adapted.Add("3");
			// Writes go through the first conversion: "3" is appended as 3 and "10" replaces 1 at
			// index 0. IndexOf("2") converts its argument to 2, which is found at index 1.
			adapted[0] = "10";

			Assert.Equal(new[] { 10, 2, 3 }, lazy);
			Assert.Equal(new[] { "10", "2", "3" }, adapted);
			Assert.Equal(1, adapted.IndexOf("2"));
			Assert.Equal(1, created);
		}

		[Fact]
		public void WeakAttachedDictionary_keeps_a_value_per_owner()
		{
			var dictionary = new WeakAttachedDictionary<object, string>();
			var first = new object();
			var second = new object();

			dictionary.SetValue(first, "name", "one");
			Assert.Equal("one", dictionary.GetValue<string>(first, "name"));
			Assert.Equal("default", dictionary.GetValue(second, "name", () => "default"));
			// The second factory is not used: the "default" value made by the first call for this
			// owner is expected to have been stored.
			Assert.Equal("default", dictionary.GetValue<string>(second, "name", () => "other"));

			var third = new object();
			dictionary.CopyValues(first, third);
			Assert.Equal("one", dictionary.GetValue<string>(third, "name"));
		}
	}
}
