/*
 * Tests the states of an async value view model. Create builds a Screen with a view, adds an async
 * value named Data over the given source, and optionally lets more extend the builder. It records
 * every FullState state into a list, and Last reads that list under the same lock. Fetching waits
 * for ViewInitialized, and each test then waits for the expected final state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using Windows.UI.Xaml;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class AsyncValueViewModelTests
	{
		private class Screen : ViewModelBase
		{
		}

		private static (Screen, List<AsyncValueDataState>, IAsyncValueViewModel<string>) Create(Func<CancellationToken, Task<string>> source, Func<IAsyncValueViewModelBuilder<string, string>, IAsyncValueViewModelBuilder<string, string>> more = null)
		{
			TestApp.Setup();
			var vm = new Screen { ServiceLocator = TestApp.Context };
			vm.SetView(ViewModelBuildingTests.ViewOf(new FrameworkElement(), vm));
			// When more is null the identity function is used, so the builder holds only the
			// Execute source.
			var avvm = vm.AsyncValueViewModelProvider().Create<string>("Data", b => (more ?? (x => x))(b.Execute(source)));
			var states = new List<AsyncValueDataState>();
			avvm.FullState.Subscribe(s => { lock (states) states.Add(s.State); });
			return (vm, states, avvm);
		}

		private static AsyncValueDataState Last(List<AsyncValueDataState> states)
		{
			lock (states)
			{
				return states.LastOrDefault();
			}
		}

		[Fact]
		public async Task An_async_value_view_model_goes_from_waiting_to_its_value()
		{
			var (vm, states, avvm) = Create(ct => Task.FromResult("v"));
			// Even after a delay, the state stays NotInitialized until ViewInitialized is called.
			await Task.Delay(100);
			Assert.Equal(AsyncValueDataState.NotInitialized, Last(states));

			avvm.ViewInitialized();
			await ViewModelBuildingTests.Until(() => Last(states) == AsyncValueDataState.ValuePresent);
			Assert.Contains(AsyncValueDataState.Waiting, states);
			Assert.Equal("v", (await avvm.FullState.FirstAsync()).ValueContext.Value);
		}

		[Fact]
		public async Task An_empty_result_and_an_error_have_their_states_and_a_trigger_refetches()
		{
			// IsEmptyFromNullResultOrEmptyEnumerable makes the null result report Empty rather
			// than a value.
			var (_, emptyStates, empty) = Create(ct => Task.FromResult<string>(null), b => (IAsyncValueViewModelBuilder<string, string>)b.IsEmptyFromNullResultOrEmptyEnumerable());
			empty.ViewInitialized();
			await ViewModelBuildingTests.Until(() => Last(emptyStates) == AsyncValueDataState.Empty);

			var (_, errorStates, error) = Create(ct => throw new InvalidOperationException());
			error.ViewInitialized();
			await ViewModelBuildingTests.Until(() => Last(errorStates) == AsyncValueDataState.Error);

			var fetches = 0;
			var trigger = new Subject<Unit>();
			// Each fetch returns its own count, so "fetch 2" shows both that the trigger caused a
			// second fetch and that its value was published.
			var (_, refreshedStates, refreshed) = Create(ct => Task.FromResult("fetch " + Interlocked.Increment(ref fetches)), b => b.RefreshTrigger(() => trigger));
			refreshed.ViewInitialized();
			await ViewModelBuildingTests.Until(() => fetches == 1 && Last(refreshedStates) == AsyncValueDataState.ValuePresent);
			trigger.OnNext(Unit.Default);
			await ViewModelBuildingTests.Until(() => fetches == 2);
			await ViewModelBuildingTests.Until(async () => (await refreshed.FullState.FirstAsync()).ValueContext?.Value as string == "fetch 2");
		}
	}
}
