/*
 * Tests small equality and collection helpers with literal inputs. Each check covers one call or
 * one LINQ query that uses a helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Equality;
using velneNex.Umbrella.Extensions;
using Xunit;

namespace velneNex.Umbrella.Tests.Extensions
{
	public class HelpersTests
	{
		[Fact]
		public void FuncEqualityComparer_compares_by_the_selected_value()
		{
			var comparer = FuncEqualityComparer<string>.Create(s => s.Length);
			// Strings are compared by length, so "ab" and "cd" are equal and get the same hash.
			Assert.True(comparer.Equals("ab", "cd"));
			Assert.False(comparer.Equals("ab", "c"));
			// A null argument compares unequal to a non-null string without throwing.
			Assert.False(comparer.Equals("ab", null));
			Assert.Equal(comparer.GetHashCode("ab"), comparer.GetHashCode("xy"));

			// Keys are compared with the given StringComparer, so "A" and "a" match and Distinct
			// keeps one pair.
			var ignoringCase = FuncEqualityComparer.Create<KeyValuePair<string, int>, string>(p => p.Key, StringComparer.OrdinalIgnoreCase);
			Assert.Single(new[] { KeyValuePair.Create("A", 1), KeyValuePair.Create("a", 2) }.Distinct(ignoringCase));
		}

		[Fact]
		public void GroupDescriptorComparer_sorts_keys_by_the_preset_list_and_the_others_last()
		{
			var comparer = new GroupDescriptorComparer<string>(new[] { "high", "low" });
			var sorted = new[] { "other", "low", "high" }.OrderBy(k => k, comparer);
			// Keys follow the order of the preset list, and a key missing from it sorts after
			// every listed key.
			Assert.Equal(new[] { "high", "low", "other" }, sorted);
		}

		[Fact]
		public void ToGroupedDictionary_maps_each_key_to_its_items()
		{
			var grouped = new[] { 1, 2, 3, 4 }.GroupBy(i => i % 2 == 0 ? "even" : "odd").ToGroupedDictionary();
			Assert.Equal(new[] { 2, 4 }, grouped["even"]);
			Assert.Equal(new[] { 1, 3 }, grouped["odd"]);
		}

		[Fact]
		public void QueueExtensions_Remove_keeps_the_others_in_order()
		{
			var queue = new Queue<int>(new[] { 1, 2, 3, 2 });
			// Every match is removed, not only the first, and the rest keep their order. A second
			// call finds nothing and returns false.
			Assert.True(queue.Remove(x => x == 2));
			Assert.Equal(new[] { 1, 3 }, queue);
			Assert.False(queue.Remove(x => x == 2));
		}

		[Fact]
		public void Key_is_a_composite_dictionary_key()
		{
			var values = new Dictionary<Key, string> { { new Key("a", 1), "first" } };
			// A key built from arguments equals one built from a list holding the same values in
			// the same order, so the dictionary finds the entry.
			Assert.Equal("first", values[new Key(new List<object> { "a", 1 })]);
			Assert.False(values.ContainsKey(new Key("a", 2)));
			Assert.False(new Key("a").Equals(null));
		}

		[Fact]
		public void BindableGroup_enumerates_its_items()
		{
			var group = new BindableGroup<string, int>("k", new List<int> { 1, 2 });
			Assert.True(group.HasItems);
			Assert.Equal(new[] { 1, 2 }, group);
			// A group created with only a key has no items.
			Assert.False(new BindableGroup<string, int>("empty").HasItems);
		}
	}
}
