/*
 * Tests three things. CollectionSynchronizer mirrors an ObservableCollection into a List and a
 * Collection through both strategies. PageStateServiceAdapter turns view state names into enum
 * values. Browser.NavigateToAsync records the Uri it opens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using velneNex.Umbrella.Utilities.CollectionSynchronizer;
using velneNex.Umbrella.Utilities.Services.ApplicationViewState;
using velneNex.Umbrella.Utilities.Tasks.Browser;
using Xunit;

namespace velneNex.Umbrella.Tests.Utilities
{
	public class UtilitiesTests
	{
		[Fact]
		public void CollectionSynchronizer_mirrors_add_remove_move_and_reset()
		{
			var source = new ObservableCollection<int> { 1, 2, 3 };
			var list = new List<string>();
			var collection = new Collection<string>();
			var positions = new List<int>();
			// Three synchronizers share one source. The middle one maps each item to its index
			// instead of its text, which shows the index passed to the mapping.
			using (new CollectionSynchronizer<int>(source, new ListImplementationSynchronizationStrategy<int, string>(list, i => i.ToString())))
			using (new CollectionSynchronizer<int>(source, new ListImplementationSynchronizationStrategy<int, int>(positions, (item, index) => index)))
			using (new CollectionSynchronizer<int>(source, new ListInterfaceSynchronizationStrategy<int, string>(collection, i => i.ToString())))
			{
				Action check = () =>
				{
					var expected = source.Select(i => i.ToString()).ToArray();
					Assert.Equal(expected, list);
					Assert.Equal(expected, collection);
				};
				check();
				source.Add(5);
				check();
				// After adding 5, the four items map to indices 0 to 3.
				Assert.Equal(new[] { 0, 1, 2, 3 }, positions);
				source.Insert(1, 4);
				check();
				source.RemoveAt(0);
				check();
				// The source is now 4, 2, 3, 5. Move(0, 2) gives 2, 3, 4, 5, and Move(2, 1) then
				// gives 2, 4, 3, 5.
				source.Move(0, 2);
				check();
				source.Move(2, 1);
				check();
				source.Clear();
				check();
			}
		}

		private class ViewStateService : IApplicationViewStateService
		{
			/// <summary>
			/// Emits two states and completes, which lets ToArray in the test finish.
			/// </summary>
			public IObservable<IViewState> ObserveCurrentViewState() => new[] { "Narrow", "Wide" }.Select(n => (IViewState)new ViewState { Name = n }).ToObservable();

			public void RegisterState(string name, Action<IViewStateBuilder> builder) => throw new NotSupportedException();
		}

		/// <summary>
		/// Wide is declared before Narrow, yet "Narrow" maps to Narrow, so the adapter matches by
		/// name, not position.
		/// </summary>
		public enum Layout
		{
			Wide,
			Narrow
		}

		[Fact]
		public async Task PageStateServiceAdapter_gives_the_view_states_as_values()
		{
			var states = await new PageStateServiceAdapter<Layout>(new ViewStateService()).ObserveState().ToArray();
			Assert.Equal(new[] { Layout.Narrow, Layout.Wide }, states);
		}

		[Fact]
		public async Task NavigateToAsync_opens_the_uri_in_the_browser()
		{
			var browser = new Browser();
			Assert.True(await browser.NavigateToAsync("https://example.org/a"));
			Assert.Equal(new Uri("https://example.org/a"), browser.Opened.Single());
		}
	}
}
