/*
 * Drives the view activities controller end to end. The App helper registers a Main flow of Home,
 * Other and Detail and a separate top Basket flow. Their pages go either directly into a root
 * panel or into a single-view pane, and a ViewActivitiesController is wired to a self-learning
 * view pool that saves to an in-memory persister. Because the controller and launcher run on the
 * task pool, tests wait on the observed stack and poll the panel's children until the expected
 * state appears. Further tests cover the layout registry, nested presenter transitions, the view
 * pool, the application view state service and the diagnostic controller view model.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Patterns.Persistence;
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.Building;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Tests.Presentation;
using velneNex.Umbrella.Views.Activities;
using velneNex.Umbrella.Views.Activities.Layouting;
using velneNex.Umbrella.Views.Activities.Layouts;
using velneNex.Umbrella.Views.Activities.ViewPooling;
using velneNex.Umbrella.Views.Services.ViewPresenters;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace velneNex.Umbrella.Tests.Navigation
{
	public class NavigationTests
	{
		/// <summary>
		/// Bounds every wait on an observed stack or view state, so a state that never comes fails
		/// the test instead of hanging it.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		public class HomeViewModel : ViewModelBase
		{
		}

		public class DetailViewModel : ViewModelBase
		{
		}

		public class HomePage : FrameworkElement
		{
		}

		public class DetailPage : FrameworkElement
		{
		}

		public class OtherViewModel : ViewModelBase
		{
		}

		public class OtherPage : FrameworkElement
		{
		}

		public class BasketPage : FrameworkElement
		{
		}

		/// <summary>
		/// Keeps the data of the view pool in memory.
		/// </summary>
		internal class MemoryPersister : IDataPersister<ApplicationActivitiesData>
		{
			/// <summary>
			/// Holds the last value saved; tests read it to see what the view pool recorded.
			/// </summary>
			public ApplicationActivitiesData Data { get; private set; }

			public async Task Save(CancellationToken ct, ApplicationActivitiesData data) => Data = data;

			public async Task<ApplicationActivitiesData> Load(CancellationToken ct) => Data;

			/// <summary>
			/// Update throws NotSupportedException, so this persister only serves Save and Load.
			/// </summary>
			public Task<ApplicationActivitiesData> Update(CancellationToken ct, DataPersisterUpdaterWithContext<ApplicationActivitiesData> updater) => throw new NotSupportedException();
		}

		/// <summary>
		/// Forwards Get, Release and Dispose to Pool, which is assigned only after the controller
		/// is built, because the pool's constructor takes a factory for that controller.
		/// </summary>
		private class PoolProvider : velneNex.Umbrella.Activities.ViewActivities.IViewProvider
		{
			public SelfLearningPredictiveViewPool Pool;

			public Android.Views.View Get(velneNex.Umbrella.Activities.ViewActivities.LayoutViewInfos infos, int windowId) => Pool.Get(infos, windowId);

			public void Release(velneNex.Umbrella.Activities.ViewActivities.LayoutViewInfos infos, int windowId, Android.Views.View view) => Pool.Release(infos, windowId, view);

			public void Dispose() => Pool.Dispose();
		}

		/// <summary>
		/// An application with a Home, Other and Detail flow and a top Basket activity, displayed in a panel of the window
		/// (the flow in one layout on a pane of the panel, which shows one page at a time, if <paramref name="inPane"/>).
		/// </summary>
		internal class App
		{
			/// <summary>
			/// isTopDetail makes Detail a top activity of the flow. inPane places the three flow
			/// pages in one single-view layout inside a Pane instead of giving each its own page in
			/// the root panel.
			/// </summary>
			public App(bool isTopDetail = false, bool inPane = false)
			{
				TestApp.Setup();
				var provider = new ActivityProvider();
				// Home is the home step of the Main flow; Basket is a top activity in a flow of
				// its own.
				provider.Flow(fb => fb
					.AddStep(provider.Content<HomeViewModel>(b => b.IsHome = true, "Home"))
					.AddStep(provider.Content<OtherViewModel>("Other"))
					.AddStep(provider.Content<DetailViewModel>(b => b.IsTop = isTopDetail, "Detail")), "Main");
				provider.Flow(fb => fb.AddStep(provider.Content<OtherViewModel>(b => b.IsTop = true, "Basket")), "Basket");

				// The panel is created and set as window content on the UI thread.
				Panel = TestApp.OnUIThread(() => new Panel());
				TestApp.OnUIThread(() => Window.Current.Content = Panel);

				var presenter = new PanelViewPresenterAdapter(Panel, "Root", TestApp.UIThread);
				// Basket always gets its own page in the root panel, in either mode.
				Layouts = new LayoutRegistry().RegisterPage<BasketPage>(presenter, "Basket");
				if (inPane)
				{
					// The pane is a presenter nested in the root presenter and is created by
					// identity from the Pane it holds.
					var pane = ViewPresenter<Pane>.Create<Pane>(presenter, p => p, "Pane");
					var layout = new LayoutInfos { Name = "Pane", Factory = () => new SingleViewLayout(pane, "Pane") };
					// Each entry pairs an activity name with the page type built for it inside the
					// pane layout.
					layout.Views.Add(new velneNex.Umbrella.Activities.ViewActivities.LayoutViewInfos("Home", typeof(HomePage)));
					layout.Views.Add(new velneNex.Umbrella.Activities.ViewActivities.LayoutViewInfos("Other", typeof(OtherPage)));
					layout.Views.Add(new velneNex.Umbrella.Activities.ViewActivities.LayoutViewInfos("Detail", typeof(DetailPage)));
					Layouts.Register(layout);
				}
				else
				{
					Layouts
						.RegisterPage<HomePage>(presenter, "Home")
						.RegisterPage<OtherPage>(presenter, "Other")
						.RegisterPage<DetailPage>(presenter, "Detail");
				}

				// As an application's locator does, the controller gets the pool which is created once it exists.
				var views = new PoolProvider();
				Controller = new ViewActivitiesController(
					provider,
					new ActivityLauncher(TestApp.Context, TaskPoolScheduler.Default),
					new ViewModelFactory(TestApp.Context, ViewModelBuildingTests.ViewOf),
					views,
					Layouts,
					TaskPoolScheduler.Default);
				// The pool gets factories for the controller and the layouts, and the same
				// in-memory persister that the tests inspect.
				Pool = views.Pool = new SelfLearningPredictiveViewPool(() => Controller, () => Layouts, Persister, TaskPoolScheduler.Default);
			}

			public Panel Panel { get; }
			public LayoutRegistry Layouts { get; }
			public MemoryPersister Persister { get; } = new MemoryPersister();
			public SelfLearningPredictiveViewPool Pool { get; }
			public ViewActivitiesController Controller { get; }

			/// <summary>
			/// Takes a snapshot array of the panel's children on the UI thread.
			/// </summary>
			public Android.Views.View[] Children => TestApp.OnUIThread(() => Panel.Children.ToArray());

			/// <summary>
			/// Returns the first stack observed for id 0 that meets the condition, and fails after
			/// Timeout.
			/// </summary>
			public async Task<IViewActivityStack> Stack(Func<IViewActivityStack, bool> condition)
				=> await Controller.GetAndObserveStack(0).FirstAsync(condition).Timeout(Timeout).ToTask();

			public static string[] Names(System.Collections.Generic.IEnumerable<IViewActivityInstance> instances)
				=> instances.Select(i => i.Activity.Name).ToArray();
		}

		[Fact]
		public async Task Start_lays_out_the_view_with_its_view_model_and_publishes_the_stack()
		{
			var app = new App();

			var home = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));

			Assert.Equal("Home", home.Activity.Name);
			// The stack is published asynchronously, so the test waits for one with an active
			// instance.
			var stack = await app.Stack(s => s.Actives.Any());
			Assert.Equal(new[] { "Home" }, App.Names(stack.Actives));
			var viewModel = await home.GetViewModel(CancellationToken.None);
			Assert.IsType<HomeViewModel>(viewModel);
			// The page appears later on the UI thread, so the test polls until the panel's only
			// child is a HomePage whose DataContext is the same view model.
			await ViewModelBuildingTests.Until(() => app.Children.SingleOrDefault() is HomePage page && TestApp.OnUIThread(() => page.DataContext) == viewModel);
		}

		[Fact]
		public async Task Starting_another_activity_stacks_it_and_RestorePrevious_brings_back_the_previous_one()
		{
			var app = new App();
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			await app.Stack(s => s.Actives.Any());

			var detail = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Detail"));

			// Detail becomes the only active instance, while Home stays below it in the stack.
			var stack = await app.Stack(s => App.Names(s.Actives).SequenceEqual(new[] { "Detail" }));
			Assert.Equal(new[] { "Home", "Detail" }, App.Names(stack.Stack));
			await ViewModelBuildingTests.Until(() => app.Children.LastOrDefault() is DetailPage);

			await app.Controller.RestorePrevious(CancellationToken.None);

			// Unthrottled, the stack can show Home active again while Detail is still last in it.
			stack = await app.Stack(s => App.Names(s.Actives).SequenceEqual(new[] { "Home" }) && App.Names(s.Stack).Last() == "Home");
			Assert.Equal("Home", App.Names(stack.Stack).Last());
			await ViewModelBuildingTests.Until(() => app.Children.LastOrDefault() is HomePage);

			// Detail, no longer active after the restore, is stopped, which leaves only Home in
			// the stack.
			await detail.Stop(CancellationToken.None);
			stack = await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home" }));
		}

		[Fact]
		public void The_layout_registry_refuses_a_second_layout_and_unknown_activities_and_names_count_up()
		{
			var presenter = new PanelViewPresenterAdapter("Root", () => new Panel(), TestApp.UIThread);
			var layouts = new LayoutRegistry().RegisterPage<HomePage>(presenter, "Home");

			// Registering a second layout under a name already taken throws
			// InvalidOperationException; asking for an unknown name throws
			// IndexOutOfRangeException.
			Assert.Throws<InvalidOperationException>(() => layouts.RegisterPage<DetailPage>(presenter, "Home"));
			Assert.Throws<IndexOutOfRangeException>(() => layouts.GetLayout("Unknown"));

			var layout = Layout.GenerateAnonymousName();
			// Each anonymous name generated sorts after the previous one by ordinal comparison.
			Assert.True(string.CompareOrdinal(Layout.GenerateAnonymousName(), layout) > 0);
			var presenterName = ViewPresenter.GetAnonymousName();
			Assert.True(string.CompareOrdinal(ViewPresenter.GetAnonymousName(), presenterName) > 0);
		}
	
		[Fact]
		public async Task EnforceHome_starts_home_when_the_stack_would_be_empty_and_EnforceTop_clears_all_but_home()
		{
			var app = new App(isTopDetail: true);
			var other = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Other"));
			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Other" }));

			// Other is the only entry when it stops, so Home, the home step, is started in its
			// place and the stack is never left empty.
			await other.Stop(CancellationToken.None);
			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home" }));

			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Other"));
			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home", "Other" }));
			// Detail is a top activity here, so starting it removes Other and leaves only Home
			// under it.
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Detail"));
			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home", "Detail" }));
		}

		[Fact]
		public async Task Stopping_an_activity_over_a_released_page_of_its_flow_brings_back_that_page()
		{
			var app = new App(inPane: true);
			var home = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			var other = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Other"));
			await app.Stack(s => App.Names(s.Actives).SequenceEqual(new[] { "Other" }));

			// The pane shows one page at a time: Home's view is released under Other.
			await other.Stop(CancellationToken.None);

			var stack = await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home" }));
			// Home comes back as the same instance, not as a newly started one.
			Assert.Same(home, stack.Stack.Single());
		}

		/// <summary>
		/// The container type that ViewPresenter&lt;Pane&gt; creates as the nested panel in the
		/// pane layout.
		/// </summary>
		public class Pane : Panel
		{
		}

		[Fact]
		public async Task Going_back_twice_on_a_flow_on_a_pane_shows_each_previous_page_with_its_view_model()
		{
			var app = new App(inPane: true);
			var home = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			var other = await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Other"));
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Detail"));
			await app.Stack(s => App.Names(s.Actives).SequenceEqual(new[] { "Detail" }));

			// Steps back from Detail to Other, then from Other to Home, checking both the stack
			// and the page the pane shows after each step.
			foreach (var previous in new[] { other, home })
			{
				await app.Controller.RestorePrevious(CancellationToken.None);

				// The restored instance must be the only active one and the last in the stack,
				// compared by reference.
				await app.Stack(s => s.Actives.SequenceEqual(new[] { previous }) && s.Stack.LastOrDefault() == previous);
				var viewModel = await previous.GetViewModel(CancellationToken.None);
				// The pane's last child must carry the restored instance's view model as its
				// DataContext.
				await ViewModelBuildingTests.Until(() => TestApp.OnUIThread(() => ((app.Panel.Children.Single() as Pane)?.Children.LastOrDefault() as FrameworkElement)?.DataContext) == viewModel);
			}
			Assert.Same(home, (await app.Stack(s => true)).Stack.Single());
		}

		[Fact]
		public async Task A_nested_presenter_stacks_forward_unstacks_backward_and_obfuscates()
		{
			TestApp.Setup();
			var root = TestApp.OnUIThread(() => new Panel());
			TestApp.OnUIThread(() => Window.Current.Content = root);
			var presenter = ViewPresenter<Pane>.Create<Pane>(new PanelViewPresenterAdapter(root, null, TestApp.UIThread), pane => pane, "Pane");
			var directions = new System.Collections.Generic.List<TransitionDirection>();
			// Records each transition direction and returns null instead of a transition.
			presenter.Transition = (p, container, oldView, newView, direction) =>
			{
				directions.Add(direction);
				return null;
			};
			var first = TestApp.OnUIThread(() => new FrameworkElement());
			var second = TestApp.OnUIThread(() => new FrameworkElement());

			// Creating the first view and bringing it into view adds the Pane to the root and the
			// view to the pane.
			var firstReference = await presenter.Create(CancellationToken.None, new ViewId("First", 1), async ct => first);
			await firstReference.BringIntoView(CancellationToken.None);
			var pane = (Pane)TestApp.OnUIThread(() => root.Children.Single());
			Assert.Same(first, TestApp.OnUIThread(() => pane.Children.Single()));

			var secondReference = await presenter.Create(CancellationToken.None, new ViewId("Second", 2), async ct => second);
			await secondReference.BringIntoView(CancellationToken.None);
			// The second view replaces the first as the pane's only child.
			Assert.Same(second, TestApp.OnUIThread(() => pane.Children.Single()));

			await secondReference.Destroy(CancellationToken.None);
			// Destroying the second view brings the first one back: a Forward step, then a
			// Backward one, were recorded.
			Assert.Same(first, TestApp.OnUIThread(() => pane.Children.Single()));
			Assert.Equal(new[] { TransitionDirection.Forward, TransitionDirection.Backward }, directions);

			// While the returned handle lives, the pane's child is something other than the first
			// view; disposing the handle puts the first view back.
			var obfuscation = ((IObfuscableViewReference<Android.Views.View>)firstReference).Obfuscate();
			await ViewModelBuildingTests.Until(() => TestApp.OnUIThread(() => pane.Children.Single()) != first);
			obfuscation.Dispose();
			await ViewModelBuildingTests.Until(() => TestApp.OnUIThread(() => pane.Children.Single()) == first);
		}

		[Fact]
		public async Task A_top_activity_started_over_a_flow_on_a_pane_ends_on_top_of_the_pane()
		{
			var app = new App(inPane: true);
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Other"));
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Detail"));
			await app.Stack(s => App.Names(s.Actives).SequenceEqual(new[] { "Detail" }));

			// Basket is a top activity, so starting it over Detail leaves only Home under Basket
			// and puts Basket's page last in the root panel.
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Basket"));

			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home", "Basket" }) && App.Names(s.Actives).SequenceEqual(new[] { "Basket" }));
			Assert.IsType<BasketPage>(app.Children.Last());
		}

		[Fact]
		public async Task The_view_pool_reuses_released_views_and_records_which_activities_follow_which()
		{
			var app = new App();
			var infos = app.Layouts.GetLayoutView("Other");
			// Gets a view for Other directly from the pool, outside any activity.
			var view = TestApp.OnUIThread(() => app.Pool.Get(infos, 0));
			TestApp.OnUIThread(() =>
			{
				app.Pool.Release(infos, 0, view);
				return true;
			});
			await Task.Delay(1500);
			// After the release and a pause of 1.5 s, the pool hands back the same view for the
			// same layout view.
			Assert.Same(view, TestApp.OnUIThread(() => app.Pool.Get(infos, 0)));

			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			await app.Stack(s => s.Actives.Any());
			await Task.Delay(1000); // the pool follows the stack throttled by 500 ms
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Detail"));

			// Polls until the persisted data records that Detail was reached from a Home activity.
			await ViewModelBuildingTests.Until(() => app.Persister.Data?.Activities?.Values
				.SelectMany(window => window)
				.Any(activity => activity.Activity == "Home" && (activity.ReachedActivities?.ContainsKey("Detail") ?? false)) ?? false);
		}

		/// <summary>
		/// Lets the test push pause and resume events for an activity; the destroyed stream never
		/// fires.
		/// </summary>
		private class Tracker : global::Umbrella.Services.Android.Navigation.IActivityTracker
		{
			public readonly System.Reactive.Subjects.Subject<Android.App.Activity> Pause = new System.Reactive.Subjects.Subject<Android.App.Activity>();
			public readonly System.Reactive.Subjects.Subject<Android.App.Activity> Resume = new System.Reactive.Subjects.Subject<Android.App.Activity>();

			public IObservable<Android.App.Activity> ObservePause() => Pause;

			public IObservable<Android.App.Activity> ObserveResume() => Resume;

			public IObservable<Android.App.Activity> ObserveDestroyed() => Observable.Never<Android.App.Activity>();
		}

		[Fact]
		public async Task The_view_state_is_the_newest_registered_one_which_matches_the_screen()
		{
			TestApp.Setup();
			var configuration = Uno.UI.ContextHelper.Current.Resources.Configuration;
			// An 800 by 400 dp screen meets the Wide condition, which needs a width of at least
			// 600.
			configuration.ScreenWidthDp = 800;
			configuration.ScreenHeightDp = 400;
			var tracker = new Tracker();
			var service = TestApp.OnUIThread(() =>
			{
				var s = new velneNex.Umbrella.Views.Services.ApplicationViewState.ApplicationViewStateService(tracker, TestApp.UIThread);
				s.RegisterState("Any", b => { });
				s.RegisterState("Wide", b => b.AddCondition(size => size.Width >= 600));
				return s;
			});

			// Both states match, and Wide, the one registered last, is the current state.
			Assert.Equal("Wide", (await service.ObserveCurrentViewState().FirstAsync().Timeout(Timeout)).Name);

			var activity = new Uno.UI.BaseActivity();
			// A resumed activity whose screen is 400 dp wide fails the Wide condition, so the
			// current state becomes Any.
			activity.Resources.Configuration.ScreenWidthDp = 400;
			activity.Resources.Configuration.ScreenHeightDp = 800;
			tracker.Resume.OnNext(activity);
			await service.ObserveCurrentViewState().FirstAsync(state => state.Name == "Any").Timeout(Timeout);
			service.Dispose();

			// Loaded is collected for 200 ms and must produce exactly one value.
			var loaded = await new velneNex.Umbrella.Views.Navigation.KeepLoadedView(TestApp.UIThread).Loaded
				.TakeUntil(Observable.Timer(TimeSpan.FromMilliseconds(200))).ToList();
			Assert.Single(loaded);
		}

		[Fact]
		public async Task The_controller_view_model_lists_the_stack_and_stops_an_instance()
		{
			var app = new App();
			// The diagnostic view model finds the controller through the service locator, so the
			// controller is published there first.
			TestApp.Context.Publish<IViewActivitiesController>(app.Controller);
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			await app.Controller.Start(CancellationToken.None, new ViewActivityRequest("Detail"));
			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home", "Detail" }));

			var vm = new velneNex.Umbrella.Presentation.Activities.Common.Diagnostics.ViewActivitiesControllerViewModel { ServiceLocator = TestApp.Context };
			vm.SetView(ViewModelBuildingTests.ViewOf(TestApp.OnUIThread(() => new FrameworkElement()), vm));
			velneNex.Umbrella.Presentation.Activities.Common.Diagnostics.ViewActivitiesControllerViewModel.ActivityInstanceViewModel detail = null;
			// Polls until the Stack property lists the windows and the Detail entry exposes a Stop
			// command.
			await ViewModelBuildingTests.Until(() =>
			{
				var windows = vm["Stack"] as System.Collections.Generic.IEnumerable<velneNex.Umbrella.Presentation.Activities.Common.Diagnostics.ViewActivitiesControllerViewModel.WindowViewModel>;
				detail = windows?.SelectMany(w => w.Activities).FirstOrDefault(a => a.Instance.Activity.Name == "Detail");
				return detail?["Stop"] is System.Windows.Input.ICommand;
			});

			((System.Windows.Input.ICommand)detail["Stop"]).Execute(null);
			// Executing Stop on the Detail entry leaves only Home in the stack.
			await app.Stack(s => App.Names(s.Stack).SequenceEqual(new[] { "Home" }));
		}
	}
}
