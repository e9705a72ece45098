/*
 * Tests the AsyncValue factories and combinators and the subject types. The tests count how often
 * a selector, task or connection runs, which shows which values rerun for each subscriber and
 * which share one result. Subjects use Scheduler.Immediate where possible, so delivery is
 * synchronous and the lists can be checked right after each call.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Observables;
using Xunit;

namespace velneNex.Umbrella.Tests.Core
{
	public class AsyncValueTests
	{
		[Fact]
		public async Task DeferredStart_gives_the_value_to_each_subscriber_and_errors_when_the_selector_throws()
		{
			var calls = 0;
			var value = AsyncValue.DeferredStart(() => { calls++; return 42; }, Scheduler.Default);

			Assert.Equal(42, await value);
			Assert.Equal(42, await value);
			// Each await subscribes again, and each subscription runs the selector, so calls
			// reaches 2.
			Assert.Equal(2, calls);

			int Fail() => throw new InvalidOperationException("boom");
			var failing = AsyncValue.DeferredStart(Fail, Scheduler.Default);
			// An exception from the selector comes out as the error of the await.
			await Assert.ThrowsAsync<InvalidOperationException>(async () => await failing);
		}

		[Fact]
		public async Task FromTask_is_cold_and_cancels_its_task_when_disposed()
		{
			var runs = 0;
			// The task factory runs only when subscribed, and each await starts a new task, which
			// gives 1 and then 2.
			var value = AsyncValue.FromTask(ct => Task.FromResult(++runs));
			Assert.Equal(0, runs);
			Assert.Equal(1, await value);
			Assert.Equal(2, await value);

			var cancelled = new TaskCompletionSource<bool>();
			var pending = AsyncValue.FromTask(async ct =>
			{
				// Disposing the subscription cancels the token, which completes the cancelled
				// task; the infinite delay would otherwise never end.
				ct.Register(() => cancelled.TrySetResult(true));
				await Task.Delay(Timeout.Infinite, ct);
			});
			pending.Subscribe(_ => { }).Dispose();
			Assert.True(await cancelled.Task.WaitAsync(TimeSpan.FromSeconds(5)));
		}

		[Fact]
		public async Task AsyncAggregate_folds_the_steps_until_one_is_empty()
		{
			var steps = new Queue<int>(new[] { 3, 4 });
			var seen = new List<int>();
			// The step is called with the current accumulator, and its value is folded in until a
			// step is empty. The step gives 3 for 0, so the total is 3; it gives 4 for 3, so the
			// total is 7; at 7 it is empty, which leaves 7.
			var total = AsyncValue.AsyncAggregate(
				0,
				acc =>
				{
					seen.Add(acc);
					return steps.Count > 0 ? AsyncValue.Return(steps.Dequeue(), Scheduler.Immediate) : AsyncValue.Empty<int>(Scheduler.Immediate);
				},
				(acc, next) => acc + next);

			Assert.Equal(7, await total);
			Assert.Equal(new[] { 0, 3, 7 }, seen);

			// A step that gives its value at once, followed by one that ends later.
			var later = AsyncValue.AsyncAggregate(
				0,
				acc => acc == 0 ? AsyncValue.Return(5, Scheduler.Immediate) : AsyncValue.Empty<int>(Scheduler.Default),
				(acc, next) => acc + next);
			// The accumulator goes 0, then 5, then hits an empty step completing on
			// Scheduler.Default. Timeout makes a missing result fail instead of hang.
			Assert.Equal(5, await later.Timeout(TimeSpan.FromSeconds(5)));
		}

		[Fact]
		public async Task SelectValue_chains_a_second_value_and_a_task()
		{
			// The value 2 becomes 20 through the second async value and 21 through the task.
			var chained = AsyncValue.Return(2, Scheduler.Default)
				.SelectValue(v => AsyncValue.Return(v * 10, Scheduler.Default))
				.SelectValue(v => Task.FromResult(v + 1), Scheduler.Default);

			Assert.Equal(21, await chained);
		}

		[Fact]
		public async Task AsAsyncValue_keeps_only_the_first_item()
		{
			// ToList collects only 1 of the three source items.
			Assert.Equal(new[] { 1 }, await new[] { 1, 2, 3 }.ToObservable().AsAsyncValue().ToList());
		}
	}

	public class SubjectTests
	{
		[Fact]
		public void ReplayOneSubject_replays_the_last_value_and_the_initial_one()
		{
			var subject = new ReplayOneSubject<int>(Scheduler.Immediate);
			subject.OnNext(1);
			subject.OnNext(2);
			var late = new List<int>();
			subject.Subscribe(late.Add);
			subject.OnNext(3);
			// A late subscriber gets the last value, 2, and then 3; the value 1 is gone.
			Assert.Equal(new[] { 2, 3 }, late);

			var withInitial = new ReplayOneSubject<string>(Scheduler.Immediate, initialValue: "first");
			var seen = new List<string>();
			withInitial.Subscribe(seen.Add);
			// An initial value is replayed even though OnNext was never called.
			Assert.Equal(new[] { "first" }, seen);
		}

		[Fact]
		public void ReplayOneSubject_keeps_or_flushes_its_value_when_it_ends_as_its_mode_says()
		{
			var kept = new ReplayOneSubject<int>(Scheduler.Immediate);
			kept.OnNext(5);
			kept.OnCompleted();
			var keptSeen = new List<int>();
			var completed = false;
			kept.Subscribe(keptSeen.Add, () => completed = true);
			// In the default mode the last value outlives completion, so a late subscriber gets 5
			// and then OnCompleted.
			Assert.Equal(new[] { 5 }, keptSeen);
			Assert.True(completed);

			// FlushValueOnError drops the value when the error arrives, so a late subscriber sees
			// only the error.
			var flushed = new ReplayOneSubject<int>(Scheduler.Immediate, ReplayOneSubjectMode.FlushValueOnError);
			flushed.OnNext(5);
			flushed.OnError(new InvalidOperationException());
			var flushedSeen = new List<int>();
			Exception error = null;
			flushed.Subscribe(flushedSeen.Add, e => error = e);
			Assert.Empty(flushedSeen);
			Assert.IsType<InvalidOperationException>(error);
		}

		[Fact]
		public async Task ReplayOneSubjectWithInitialValue_loads_its_initial_value_once()
		{
			var loads = 0;
			var subject = new ReplayOneSubjectWithInitialValue<int>(Scheduler.Default, ct => Task.FromResult(++loads * 100));

			Assert.Equal(100, await subject.FirstAsync());
			Assert.Equal(100, await subject.FirstAsync());
			// Two subscriptions trigger one load: 1 × 100 gives 100 both times.
			Assert.Equal(1, loads);
		}

		[Fact]
		public async Task ReplayAsyncValue_shares_one_connection()
		{
			var connections = 0;
			var replay = new ReplayAsyncValue<string>(Scheduler.Immediate, () => AsyncValue.DeferredStart(() => "v" + ++connections, Scheduler.Immediate));

			Assert.Equal("v1", await replay);
			Assert.Equal("v1", await replay);
			// Every new connection would produce a new string, so "v1" twice with a count of 1
			// shows both awaits shared one connection.
			Assert.Equal(1, connections);
		}

		[Fact]
		public void AsyncValueSubject_broadcasts_and_refuses_subscribers_once_disposed()
		{
			var subject = new AsyncValueSubject<int>();
			var a = new List<int>();
			var b = new List<int>();
			subject.Subscribe(a.Add);
			var bSubscription = subject.Subscribe(b.Add);
			subject.OnNext(1);
			bSubscription.Dispose();
			subject.OnNext(2);

			Assert.Equal(new[] { 1, 2 }, a);
			// After b's subscription is disposed, only a receives 2.
			Assert.Equal(new[] { 1 }, b);

			subject.Dispose();
			Assert.Throws<ObjectDisposedException>(() => subject.Subscribe(_ => { }));
		}
	}
}
