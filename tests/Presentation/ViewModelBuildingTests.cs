/*
 * Tests how ViewModelBase's builder wires up a view model, and how ViewModelFactory creates one.
 * The builder covers properties attached from tasks and observables with write-back callbacks,
 * child view models, service resolution and Loaded callbacks. The factory injects the service
 * locator, binds the view and exposes the parameters. Background work is checked by polling with
 * the Until helpers, which other test classes also call.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation.Light;
using Windows.UI.Xaml;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class ViewModelBuildingTests
	{
		/// <summary>
		/// Polls every 20 ms for at most 250 tries, about five seconds, and then asserts. A
		/// condition that never holds fails the test instead of hanging it.
		/// </summary>
		internal static async Task Until(Func<bool> condition)
		{
			for (var i = 0; i < 250 && !condition(); i++)
			{
				await Task.Delay(20);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// Polls the same way for an asynchronous condition. The condition is awaited once more for
		/// the final assertion, so it must be safe to evaluate repeatedly.
		/// </summary>
		internal static async Task Until(Func<Task<bool>> condition)
		{
			for (var i = 0; i < 250 && !await condition(); i++)
			{
				await Task.Delay(20);
			}
			Assert.True(await condition());
		}

		/// <summary>
		/// View model whose two writers record every value written to them in Written, in order, so
		/// the test can see which writes reached the callbacks.
		/// </summary>
		private class Form : ViewModelBase
		{
			public readonly List<string> Written = new List<string>();
			public readonly TaskCompletionSource<string> Loading = new TaskCompletionSource<string>();
			public int LazySubscriptions;

			public Form()
			{
				// Name is read from a completed task. Nick comes from an observable that emits
				// once and never completes. Data waits on the Loading task and has no writer. Lazy
				// is marked SubscribeOnGetValue, and its Defer increments LazySubscriptions on
				// each subscription.
				Build(vmb => vmb.Properties(pb => pb
					.Attach("Name", ct => Task.FromResult("first"), async (string value, CancellationToken ct) => Written.Add(value))
					.Attach(this.GetProperty("Nick"), () => Observable.Return("Ann").Concat(Observable.Never<string>()), async (string value, CancellationToken ct) => Written.Add(value))
					.Attach("Data", ct => Loading.Task)
					.Attach("Lazy", () => Observable.Defer(() => { Interlocked.Increment(ref LazySubscriptions); return Observable.Return(1); }), b => b.SubscribeOnGetValue())));
			}
		}

		[Fact]
		public async Task Two_way_task_backed_and_lazy_properties()
		{
			TestApp.Setup();
			var vm = new Form();
			var shown = 0;
			// The Exchange lets only the first notification that sees the observable's value
			// perform the two writes. Later notifications, including those raised by these writes,
			// do nothing.
			vm.PropertyChanged += (s, e) =>
			{
				if ("Ann".Equals(vm["Nick"]) && Interlocked.Exchange(ref shown, 1) == 0)
				{
					vm["Nick"] = "Bob";
					vm["Nick"] = "Cy";
				}
			};
			vm.ServiceLocator = TestApp.Context;

			await Until(() => vm.Written.Contains("Cy"));
			Assert.Equal(new[] { "Bob", "Cy" }, vm.Written);
			// After the writes, the property's Value observable gives the last written value, not
			// the one the source observable emitted.
			Assert.Equal("Cy", (await vm.GetProperty("Nick").Value.FirstAsync()).Value);
			await Until(() => "first".Equals(vm["Name"]));
			vm["Name"] = "second";
			await Until(() => vm.Written.Contains("second"));

			// Data's task has not completed yet, so the indexer gives null.
			Assert.Null(vm["Data"]);
			vm.Loading.SetResult("loaded");
			await Until(() => "loaded".Equals(vm["Data"]));

			// Leaves time for any eager subscription to happen. The counter must still be zero
			// until the indexer is read.
			await Task.Delay(100);
			Assert.Equal(0, vm.LazySubscriptions);
			// The read starts the subscription, but the value arrives asynchronously, so the test
			// polls for it.
			_ = vm["Lazy"];
			await Until(() => 1.Equals(vm["Lazy"]));
			// The repeated reads inside Until still produce only one subscription.
			Assert.Equal(1, vm.LazySubscriptions);
		}

		private class Child : ViewModelBase
		{
		}

		/// <summary>
		/// Records isFirstLoad for every Loaded callback in Loads, and receives ISchedulers from
		/// the service locator through Resolve.
		/// </summary>
		private class Parent : ViewModelBase
		{
			public readonly Child Child = new Child();
			public readonly List<bool> Loads = new List<bool>();
			public ISchedulers Schedulers;

			public Parent()
			{
				Build(vmb => vmb
					.Children(c => c.Add("Child", Child))
					.Services(s => s.Resolve(out Schedulers))
					.Loaded(async (ct, isFirstLoad) => Loads.Add(isFirstLoad)));
			}
		}

		/// <summary>
		/// Ignores the view model argument and wraps the element in a GenericView that runs on the
		/// UI thread scheduler. The signature matches what ViewModelFactory takes.
		/// </summary>
		internal static IView ViewOf(IFrameworkElement element, ViewModelBase vm) => new GenericView(element, TestApp.UIThread);

		[Fact]
		public async Task Children_services_and_loaded_come_from_the_builder()
		{
			TestApp.Setup();
			var vm = new Parent { ServiceLocator = TestApp.Context };
			var element = new FrameworkElement();
			vm.SetView(ViewOf(element, vm));

			await Until(() => vm.Child.Equals(vm["Child"]));
			// The child is given the parent's ServiceLocator.
			Assert.Same(TestApp.Context, vm.Child.ServiceLocator);
			Assert.Same(TestApp.Context.GetInstance<ISchedulers>(), vm.Schedulers);

			// Setting the window content loads the element and clearing it unloads it. So the
			// second load reports false, giving true then false in Loads.
			TestApp.OnUIThread(() => Window.Current.Content = element);
			await Until(() => vm.Loads.Count == 1);
			TestApp.OnUIThread(() => Window.Current.Content = null);
			TestApp.OnUIThread(() => Window.Current.Content = element);
			await Until(() => vm.Loads.Count == 2);
			Assert.Equal(new[] { true, false }, vm.Loads);
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}

		[Fact]
		public async Task The_factory_injects_the_view_model_binds_its_view_and_gives_its_parameters()
		{
			TestApp.Setup();
			var factory = new ViewModelFactory(TestApp.Context, ViewOf);
			var element = new FrameworkElement();

			// The Id parameter is stored as the string "12".
			var vm = (Form)await factory.CreateAndBind(CancellationToken.None, typeof(Form), ct => Task.FromResult<Android.Views.View>(element), parameters: new Dictionary<string, object> { { "Id", "12" } });

			Assert.Same(TestApp.Context, vm.ServiceLocator);
			await Until(() => element.DataContext == vm);
			// GetParameter<int> converts the stored string "12" to the integer 12.
			Assert.Equal(12, vm.GetParameter<int>("Id"));
			// A missing parameter gives null from GetParameter, but GetRequiredParameter throws
			// ArgumentNullException.
			Assert.Null(vm.GetParameter("Other"));
			Assert.Throws<ArgumentNullException>(() => vm.GetRequiredParameter("Other"));
		}
	}
}
