/*
 * Runs the same theories against both task-based priority event loops, plus one test of the
 * background provider built on a loop. The ordering tests first park the loop on a blocking item,
 * so every item under test is queued before any of them can run. The order in which they then run
 * shows how the loop chooses by priority. Members outside IPriorityEventLoopScheduler, such as
 * UnhandleExceptions, GetPerformanceStats and Dispose, are reached through dynamic, so renaming
 * them on either class fails only at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Reactive.Testing;
using velneNex.Umbrella.Concurrency;
using Xunit;

namespace velneNex.Umbrella.Tests.Concurrency
{
	public class EventLoopTests
	{
		public static IEnumerable<object[]> Loops()
		{
			// Each row holds a factory rather than an instance, so every theory run gets a fresh
			// loop. The error callbacks are empty because the tests read errors from the loop's
			// observable.
			yield return new object[] { new Func<IPriorityEventLoopScheduler>(() => new TaskPriorityEventLoopScheduler(e => { }, name: "Root")) };
			yield return new object[] { new Func<IPriorityEventLoopScheduler>(() => new TaskPriorityEventLoopSchedulerBeta(e => { }, name: "Root")) };
		}

		/// <summary>
		/// Schedules a priority-0 item that signals started and then blocks on release. Waiting for
		/// started ensures the loop thread is busy, so every item added by scheduleItems queues up.
		/// Setting release afterwards lets the queued items run in the loop's own order.
		/// </summary>
		private static void RunBehindABlocker(IPriorityEventLoopScheduler loop, Action scheduleItems)
		{
			var started = new ManualResetEventSlim();
			var release = new ManualResetEventSlim();
			loop.CreatePriorityScheduler(0, "blocker").Schedule(() => { started.Set(); release.Wait(); });
			Assert.True(started.Wait(5000));
			scheduleItems();
			release.Set();
		}

		[Theory]
		[MemberData(nameof(Loops))]
		public async Task Items_run_by_priority_and_errors_are_reported(Func<IPriorityEventLoopScheduler> create)
		{
			var loop = create();
			var order = new List<int>();
			var done = new TaskCompletionSource<bool>();
			var errors = ((dynamic)loop).UnhandleExceptions as IObservable<Exception>;
			// The subscription to the first error is made before anything fails, so the error of
			// the failing item scheduled later is not missed.
			var error = errors.FirstAsync().ToTask();

			RunBehindABlocker(loop, () =>
			{
				foreach (var priority in new[] { 5, 1, -3 })
				{
					loop.CreatePriorityScheduler(priority, "p" + priority).Schedule(() => order.Add(priority));
				}
				((IScheduler)loop).Schedule(() => done.SetResult(true));
			});

			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			// The items were queued as 5, 1, -3 and ran as -3, 1, 5, so a lower number runs first.
			// The item scheduled directly on the loop ran after all three.
			Assert.Equal(new[] { -3, 1, 5 }, order);

			// A delayed job whose timer has fired is still cancelled by its handle until it runs.
			var delayedRan = false;
			var delayedChecked = new TaskCompletionSource<bool>();
			RunBehindABlocker(loop, () =>
			{
				var delayed = loop.CreatePriorityScheduler(1, "delayed").Schedule(TimeSpan.FromMilliseconds(1), () => delayedRan = true);
				loop.CreatePriorityScheduler(2, "disposing").Schedule(() =>
				{
					// Sleeping inside a loop item keeps the loop busy for 100 ms. By then the 1 ms
					// timer has fired, so the delayed item is due but not yet run when its handle
					// is disposed.
					Thread.Sleep(100);
					delayed.Dispose();
					// If the delayed priority-1 item had not been cancelled, it would run before
					// this later priority-2 item, so delayedRan would already be true here.
					loop.CreatePriorityScheduler(2, "after").Schedule(() => delayedChecked.SetResult(delayedRan));
				});
			});
			Assert.False(await delayedChecked.Task.WaitAsync(TimeSpan.FromSeconds(5)));

			// The throw escapes the item, and the loop reports it on UnhandleExceptions, which
			// completes the error task subscribed above.
			loop.CreatePriorityScheduler(1, "failing").Schedule(() => throw new InvalidOperationException("item failed"));
			Assert.Equal("item failed", (await error.WaitAsync(TimeSpan.FromSeconds(5))).Message);
			((dynamic)loop).Dispose();
		}

		[Theory]
		[MemberData(nameof(Loops))]
		public async Task Performance_stats_report_the_items_of_a_period(Func<IPriorityEventLoopScheduler> create)
		{
			var loop = create();
			var clock = new TestScheduler();
			var periods = new List<ISchedulerPerformancePeriod>();
			var closing = DateTimeOffset.MinValue;
			// GetPerformanceStats is given a TestScheduler as its clock, so the test ends the 1 s
			// period by hand with AdvanceBy instead of waiting.
			using (((IObservable<ISchedulerPerformancePeriod>)((dynamic)loop).GetPerformanceStats(clock, TimeSpan.FromSeconds(1))).Subscribe(periods.Add))
			{
				var item = loop.CreatePriorityScheduler(1, "measured");
				// The 10 ms sleep gives the item a measured duration above the 5 ms bound checked
				// below; the lower bound leaves room for timing jitter.
				await Observable.Start(() => Thread.Sleep(10), item);
				await Task.Delay(50);
				closing = DateTimeOffset.Now;
				// Advancing the test clock by one period closes it, and exactly one period is
				// reported, holding the one measured item.
				clock.AdvanceBy(TimeSpan.FromSeconds(1).Ticks);
			}

			Assert.True(periods.Single().Start < closing - TimeSpan.FromMilliseconds(50));
			var usage = periods.Single().Usage.Single();
			Assert.Equal(SchedulerPerformancePeriodStateType.Completed, usage.State);
			Assert.True(usage.Duration >= TimeSpan.FromMilliseconds(5));
			((dynamic)loop).Dispose();
		}

		[Fact]
		public async Task Background_provider_names_the_levels_and_runs_High_before_Low()
		{
			var loop = new TaskPriorityEventLoopScheduler(e => { }, name: "Root");
			var provider = new BackgroundSchedulerProvider<string>(loop, context => 10, null);
			var sync = provider.Get("sync", "Sync");
			// Get with a key already present returns the same instance and ignores the new display
			// name "Other".
			Assert.Same(sync, provider.Get("sync", "Other"));
			// Full names join the loop name, the name given to Get and the level, separated by
			// dots.
			Assert.Equal("Root.Sync.HighPriority", sync.High().GetFullName());
			Assert.Equal("Root.Sync", sync.GetFullName());

			var order = new List<string>();
			var done = new TaskCompletionSource<bool>();
			RunBehindABlocker(loop, () =>
			{
				sync.Low().Schedule(() => { order.Add("low"); done.SetResult(true); });
				sync.High().Schedule(() => order.Add("high"));
			});
			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			// High runs before Low even though Low was queued first.
			Assert.Equal(new[] { "high", "low" }, order);
			loop.Dispose();
		}
	}
}
