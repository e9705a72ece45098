/*
 * Tests three schedulers against the main core dispatcher and the task pool. Each test schedules
 * work, awaits it through Rx operators such as Observable.Start and Observable.Timer, and then
 * checks where the work ran, how long it took or in what order it ran.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using Windows.UI.Core;
using Xunit;

namespace velneNex.Umbrella.Tests.Concurrency
{
	public class DispatcherTests
	{
		[Fact]
		public async Task DispatcherScheduler_runs_work_on_the_dispatcher_thread_and_delayed_work_after_its_delay()
		{
			var scheduler = new DispatcherScheduler(CoreDispatcher.Main);
			// HasThreadAccess is true only on the dispatcher's own thread, so a true result shows
			// the work was marshalled there.
			Assert.True(await Observable.Start(() => CoreDispatcher.Main.HasThreadAccess, scheduler));

			var watch = Stopwatch.StartNew();
			var delayed = await Observable.Timer(TimeSpan.FromMilliseconds(200), scheduler).Select(_ => CoreDispatcher.Main.HasThreadAccess);
			Assert.True(delayed);
			// The bound sits 10 ms below the 200 ms delay so timer granularity cannot fail the
			// check.
			Assert.True(watch.ElapsedMilliseconds >= 190);

			var cancelled = false;
			// The handle is disposed before the 100 ms delay ends, which must cancel the work; the
			// 300 ms wait gives it ample time to have run if the cancel had not taken effect.
			scheduler.Schedule(TimeSpan.FromMilliseconds(100), () => cancelled = true).Dispose();
			await Task.Delay(300);
			Assert.False(cancelled);
		}

		[Fact]
		public async Task IdleCoreDispatcherScheduler_runs_work_on_the_dispatcher_when_it_is_idle()
		{
			var scheduler = new IdleCoreDispatcherScheduler(CoreDispatcher.Main);
			var order = new System.Collections.Concurrent.ConcurrentQueue<string>();
			var done = new TaskCompletionSource<bool>();

			await CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				// Both items are queued from inside a Normal-priority dispatcher callback. The Low
				// item is queued after the idle one yet must run first, which shows idle work
				// waits until the dispatcher has nothing else to run.
				scheduler.Schedule(() => { order.Enqueue("idle " + CoreDispatcher.Main.HasThreadAccess); done.SetResult(true); });
				CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Low, () => order.Enqueue("low"));
			}).AsTask();
			// WaitAsync limits the wait to 5 seconds, so a dispatcher that never goes idle fails
			// the test instead of hanging it.
			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			Assert.Equal(new[] { "low", "idle True" }, order);

			var ran = false;
			scheduler.Schedule(TimeSpan.FromMilliseconds(100), () => ran = true);
			// Delayed work must not run synchronously inside Schedule.
			Assert.False(ran);
			await Task.Delay(400);
			Assert.True(ran);
		}

		[Fact]
		public async Task CustomTaskPoolScheduler_runs_items_as_tasks_and_hands_the_errors_of_its_context_to_onError()
		{
			var error = new TaskCompletionSource<Exception>();
			// The constructor's callback receives errors; TrySetResult stops a second error from
			// throwing.
			var scheduler = new CustomTaskPoolScheduler(e => error.TrySetResult(e));

			// Task.CurrentId has a value only inside a running task, so true shows the item ran as
			// a task.
			Assert.True(await Observable.Start(() => Task.CurrentId.HasValue, scheduler));
			// Inside the item, SynchronizationContext.Current is the scheduler's context; an
			// exception from a delegate sent through it must reach the onError callback.
			scheduler.Schedule(() => SynchronizationContext.Current.Send(_ => throw new InvalidOperationException("sent"), null));
			Assert.Equal("sent", (await error.Task.WaitAsync(TimeSpan.FromSeconds(5))).Message);

			var delayed = await Observable.Timer(TimeSpan.FromMilliseconds(50), scheduler).Select(_ => true);
			Assert.True(delayed);
		}
	}
}
