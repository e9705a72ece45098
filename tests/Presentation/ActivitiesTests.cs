/*
 * Exercises the activity layer: ActivityProvider builds named content activities and flows,
 * ActivityLauncher runs an activity's prerequisites and yields an ActivityInstance, Completion
 * drives complete and stop callbacks, and ViewActivityPropertiesProvider exposes Show_ and
 * IsVisible_ properties on a view model. The nested Step, Registry, Instance, ViewStack and
 * Controller types are minimal implementations of the interfaces this code consumes. Step records
 * each run into a list shared by all steps of a test, which lets the test check run order across
 * launches. Controller keeps the current stack in a BehaviorSubject: Start pushes onto it and
 * RestorePrevious pops from it, and the IsVisible properties in the last test react to those
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.Building;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class ActivitiesTests
	{
		private class Page : ViewModelBase
		{
		}

		/// <summary>
		/// Appends its name to the shared list on each Invoke and returns its fixed result, so a
		/// single list shows both the order of the steps and where the chain stopped.
		/// </summary>
		private class Step : IActivityPrerequisite
		{
			private readonly List<string> _runs;
			private readonly string _name;
			private readonly PrerequisiteResult _result;

			public Step(List<string> runs, string name, PrerequisiteResult result)
			{
				_runs = runs;
				_name = name;
				_result = result;
			}

			public Task<PrerequisiteResult> Invoke(CancellationToken ct, ActivityLaunchingContext context)
			{
				_runs.Add(_name);
				return Task.FromResult(_result);
			}
		}

		/// <summary>
		/// Upper bound on each awaited observable, so a value that never arrives fails the test
		/// instead of hanging it.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		[Fact]
		public void ActivityProvider_gives_the_same_activity_for_a_name_in_any_case()
		{
			var provider = new ActivityProvider();

			var details = provider.Content<Page>("Details");

			// Lookup ignores case: "DETAILS" returns the very instance created for "Details", and
			// Name keeps the spelling used when it was created.
			Assert.Same(details, provider.Content<Page>("DETAILS"));
			Assert.Equal("Details", details.Name);
			Assert.Equal(typeof(Page), details.ViewModel);
		}

		[Fact]
		public async Task ActivityLauncher_runs_the_prerequisites_in_order_and_stops_at_an_abort()
		{
			TestApp.Setup();
			var runs = new List<string>();
			var provider = new ActivityProvider();
			var launcher = new ActivityLauncher(TestApp.Context, TaskPoolScheduler.Default);
			// Step a completes and step b aborts, so the launch stops at b; step c belongs to the
			// separate Started activity and must not have run by then.
			var aborted = provider.Content<Page>(
				b =>
				{
					b.AddPrerequisite(new Step(runs, "a", PrerequisiteResult.Completed));
					b.AddPrerequisite(new Step(runs, "b", PrerequisiteResult.Aborted));
				},
				"Aborted");
			var started = provider.Content<Page>(b => b.AddPrerequisite(new Step(runs, "c", PrerequisiteResult.Completed)), "Started");

			// An aborted launch returns the shared ActivityInstance.Aborted value rather than a
			// new instance.
			Assert.Same(ActivityInstance.Aborted, await launcher.Start(CancellationToken.None, aborted));
			Assert.Equal(new[] { "a", "b" }, runs);

			// Parameters are given as key/value pairs; reading "ID" below for the key "Id" shows
			// that parameter keys are matched regardless of case.
			var instance = await launcher.Start(CancellationToken.None, started, new[] { new KeyValuePair<string, object>("Id", 3) });
			Assert.NotSame(ActivityInstance.Aborted, instance);
			// The list accumulates across both launches, so ["a", "b", "c"] shows that the second
			// launch ran only its own step c.
			Assert.Equal(new[] { "a", "b", "c" }, runs);
			Assert.Equal(3, instance.Parameters["ID"]);
			// An activity without conditions first reports the shared Empty summary.
			Assert.Same(ConditionsValidationSummary.Empty, await instance.GetAndObserveConditionSummary().FirstAsync().Timeout(Timeout));
		}

		[Fact]
		public async Task A_condition_is_acquired_when_not_satisfied_and_its_loss_is_seen_in_the_summary()
		{
			TestApp.Setup();
			var loggedIn = new BehaviorSubject<bool>(false);
			var logins = 0;
			// Name, a check of the current state, an observable of that state, and an acquisition
			// step; the state starts false, so the launch has to acquire it once.
			var condition = new Condition(
				"LoggedIn",
				(ct, activity, locator) => Task.FromResult(loggedIn.Value),
				locator => loggedIn,
				async (ct, locator) =>
				{
					// The first login succeeds, the user cancels the second one.
					if (Interlocked.Increment(ref logins) == 1)
					{
						loggedIn.OnNext(true);
						return PrerequisiteResult.Completed;
					}
					return PrerequisiteResult.Aborted;
				});
			var activity = new ActivityProvider().Content<Page>(b => b.AddPrerequisite(condition), "Account");

			var instance = await new ActivityLauncher(TestApp.Context, TaskPoolScheduler.Default).Start(CancellationToken.None, activity);
			Assert.NotSame(ActivityInstance.Aborted, instance);
			Assert.Equal(1, logins);

			var summary = instance.GetAndObserveConditionSummary();
			// Wait for Satisfied first, so that the Lost value awaited below can only come from
			// the change pushed afterwards.
			await summary.FirstAsync(s => s.GlobalState == ConditionValidationState.Satisfied).Timeout(Timeout);

			// The task subscribes before the state changes, so the Lost summary is awaited from a
			// live subscription.
			var lost = summary.FirstAsync(s => s.GlobalState == ConditionValidationState.Lost).Timeout(Timeout).ToTask();
			loggedIn.OnNext(false);

			Assert.Equal("LoggedIn", (await lost).Details.Single().ConditionName);
			// Losing the condition made the code acquire it again; this second attempt is the one
			// that aborts, and the summary reports Lost with the condition's name.
			Assert.Equal(2, logins);
		}

		[Fact]
		public async Task Completion_calls_its_complete_callbacks_and_gives_the_result()
		{
			var completion = new Completion(TaskPoolScheduler.Default);
			object completed = null;
			var stops = 0;
			completion.RegisterCompleteCallback(async (ct, value) => completed = value);
			completion.RegisterStopCallback(async ct => stops++);

			// Complete runs before Stop; because the completion is already finished, Stop does not
			// call the stop callbacks and stops stays 0.
			await completion.Complete(CancellationToken.None, 42);
			await completion.Stop(CancellationToken.None);

			Assert.True(completion.IsFinished);
			Assert.Equal(42, completed);
			// GetResult returns the value that was passed to Complete.
			Assert.Equal(42, await completion.GetResult(CancellationToken.None));
			Assert.Equal(0, stops);
		}

		[Fact]
		public async Task Completion_stops_when_its_stop_callbacks_succeed_or_when_forced()
		{
			var completion = new Completion(TaskPoolScheduler.Default);
			completion.RegisterStopCallback(ct => throw new InvalidOperationException("cannot stop"));

			// The exception from a stop callback propagates to the caller and leaves the
			// completion unfinished.
			await Assert.ThrowsAsync<InvalidOperationException>(() => completion.Stop(CancellationToken.None));
			Assert.False(completion.IsFinished);

			// force: true finishes the completion even though the callback still throws; since no
			// result was ever given, GetResult then ends in TaskCanceledException.
			await completion.Stop(CancellationToken.None, force: true);
			Assert.True(completion.IsFinished);
			await Assert.ThrowsAsync<TaskCanceledException>(() => completion.GetResult(CancellationToken.None));
		}

		#region ViewActivityPropertiesProvider

		/// <summary>
		/// Registry over a single flow: lookups compare activity names ignoring case and pair the
		/// match with its flow, GetActivity turns a miss into KeyNotFoundException, and the home
		/// activity is the flow's first step.
		/// </summary>
		private class Registry : IViewActivityRegistry
		{
			private readonly IViewActivitiesGroup _flow;

			public Registry(IViewActivitiesGroup flow)
			{
				_flow = flow;
			}

			public ViewActivityInfos GetActivity(string name) => FindActivity(name) ?? throw new KeyNotFoundException(name);

			public ViewActivityInfos FindActivity(string name) => _flow.Activities
				.Where(item => item.Activity.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
				.Select(item => new ViewActivityInfos(_flow, item))
				.FirstOrDefault();

			public ViewActivityInfos GetHomeActivity() => new ViewActivityInfos(_flow, _flow.Activities.First());
		}

		/// <summary>
		/// Carries only its activity; the view, the context and the view model are null, and Stop
		/// completes at once.
		/// </summary>
		private class Instance : IViewActivityInstance
		{
			public Instance(IViewActivity activity)
			{
				Activity = activity;
			}

			public IViewActivity Activity { get; }
			public IViewActivityView View => null;
			public IViewActivitiesGroupInstance Context => null;
			public IObservable<ILayoutedView> GetAndObserveView() => Observable.Return<ILayoutedView>(null);
			public Task Stop(CancellationToken ct) => Task.CompletedTask;
			public Task<ViewModelBase> GetViewModel(CancellationToken ct) => Task.FromResult<ViewModelBase>(null);
		}

		/// <summary>
		/// Snapshot of the given instances in push order; only the last one is active and visible,
		/// and an empty stack has none.
		/// </summary>
		private class ViewStack : IViewActivityStack
		{
			public ViewStack(params IViewActivityInstance[] instances)
			{
				GlobalStack = instances;
			}

			public int? DefaultWindow => null;
			public IEnumerable<IViewActivityInstance> Stack => GlobalStack;
			public IEnumerable<IViewActivityInstance> Actives => GlobalStack.Reverse().Take(1);
			public IEnumerable<IViewActivityInstance> Visibles => Actives;
			public IEnumerable<IViewActivityInstance> GlobalStack { get; }
			public IEnumerable<IViewActivityInstance> GlobalActives => Actives;
			public IEnumerable<IViewActivityInstance> GlobalVisibles => Actives;
		}

		/// <summary>
		/// A controller which shows each started activity on top of a single stack.
		/// </summary>
		private class Controller : IViewActivitiesController
		{
			/// <summary>
			/// Starts empty; because it is a BehaviorSubject, each new observer of
			/// GetAndObserveStack receives the latest snapshot at once.
			/// </summary>
			private readonly BehaviorSubject<ViewStack> _stack = new BehaviorSubject<ViewStack>(new ViewStack());

			public Controller(IViewActivityRegistry registry)
			{
				ActivityRegistry = registry;
			}

			/// <summary>
			/// Holds every request passed to Start, so the test can check the activity name and
			/// parameters; Start locks the list while adding to it.
			/// </summary>
			public readonly List<ViewActivityRequest> Requests = new List<ViewActivityRequest>();

			public IViewActivityRegistry ActivityRegistry { get; }

			public IObservable<IViewActivityStack> GetAndObserveStack(int throttling = 200) => _stack;

			public async Task<IViewActivityInstance> Start(CancellationToken ct, ViewActivityRequest request)
			{
				lock (Requests)
				{
					Requests.Add(request);
				}
				// Resolves the name through the registry, so an unknown name throws
				// KeyNotFoundException before the stack changes.
				var instance = new Instance(ActivityRegistry.GetActivity(request.Activity).Activity);
				// Publishes a new snapshot with the instance appended instead of changing the
				// current one, so snapshots already seen by observers stay as they were.
				_stack.OnNext(new ViewStack(_stack.Value.GlobalStack.Concat(new[] { instance }).ToArray()));
				return instance;
			}

			/// <summary>
			/// Publishes the stack without its last instance; on an empty stack Skip(1) yields
			/// another empty snapshot.
			/// </summary>
			public async Task RestorePrevious(CancellationToken ct, int? windowId = null)
				=> _stack.OnNext(new ViewStack(_stack.Value.GlobalStack.Reverse().Skip(1).Reverse().ToArray()));
		}

		/// <summary>
		/// Its properties come from a ViewActivityPropertiesProvider bound to the controller, with
		/// an error callback that does nothing.
		/// </summary>
		private class Home : ViewModelBase
		{
			public Home(IViewActivitiesController controller)
			{
				Build(vmb => vmb.Properties(pb =>
				{
					pb.AddResolver(() => new ViewActivityPropertiesProvider(controller, this, async (ct, error, activity) => { }, TaskPoolScheduler.Default));
					return pb;
				}));
			}
		}

		[Fact]
		public async Task Show_commands_start_their_activity_and_IsVisible_follows_the_stack()
		{
			TestApp.Setup();
			var provider = new ActivityProvider();
			// The Shop flow has Main as its first step, which makes Main the registry's home
			// activity, and Details as its second.
			var flow = provider.Flow(fb => fb.AddStep(provider.Content<Page>("Main")).AddStep(provider.Content<Page>("Details")), "Shop");
			var controller = new Controller(new Registry(flow));
			var vm = new Home(controller) { ServiceLocator = TestApp.Context };

			// Properties resolve asynchronously: the command appears first, and IsVisible_Details
			// stays null until the stack is observed, then becomes false because the stack is
			// empty.
			await ViewModelBuildingTests.Until(() => vm["Show_Details"] is ICommand);
			Assert.Null(vm["IsVisible_Details"]);
			await ViewModelBuildingTests.Until(() => false.Equals(vm["IsVisible_Details"]));

			((ICommand)vm["Show_Details"]).Execute(42);
			// Executing with 42 starts Details, the controller pushes it onto the stack, and
			// IsVisible_Details turns true.
			await ViewModelBuildingTests.Until(() => true.Equals(vm["IsVisible_Details"]));
			Assert.Equal("Details", controller.Requests.Single().Activity);
			// The command parameter arrives as a single pair keyed by its type name: Int32 for 42.
			Assert.Equal(new KeyValuePair<string, object>("Int32", 42), controller.Requests.Single().Parameters.Single());

			// Show_Previous becomes executable once there is an activity to go back to; executing
			// it pops Details, so IsVisible_Details returns to false.
			await ViewModelBuildingTests.Until(() => ((ICommand)vm["Show_Previous"]).CanExecute(null));
			((ICommand)vm["Show_Previous"]).Execute(null);
			await ViewModelBuildingTests.Until(() => false.Equals(vm["IsVisible_Details"]));
		}

		#endregion
	}
}
