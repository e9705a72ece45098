/*
 * Exercises one async primitive per test: AsyncLock queueing and cancellation, AsyncEvent
 * counting, SynchronizableExclusiveLock's read before write, and LazyAsync running its factory
 * once. It also covers AsyncReference updates with compare-and-clear, and
 * SchedulerSynchronizationContext posting versus sending.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Threading;
using Xunit;

namespace velneNex.Umbrella.Tests.Threading
{
	public class AsyncPrimitivesTests
	{
		[Fact]
		public async Task AsyncLock_holds_a_second_caller_until_the_first_releases()
		{
			var gate = new velneNex.Umbrella.Threading.AsyncLock();
			var first = await gate.LockAsync(CancellationToken.None);
			var second = gate.LockAsync(CancellationToken.None);
			// Gives the second request time to complete if the lock did not hold it back.
			await Task.Delay(50);
			Assert.False(second.IsCompleted);

			first.Dispose();
			(await second.WaitAsync(TimeSpan.FromSeconds(5))).Dispose();

			var held = await gate.LockAsync(CancellationToken.None);
			// With the lock held, an already cancelled token makes the request throw instead of
			// waiting.
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => gate.LockAsync(new CancellationToken(true)));
			held.Dispose();
		}

		[Fact]
		public async Task AsyncEvent_counts_releases_and_queues_waiters()
		{
			// Starts with one count, so the first Wait completes at once and the next one waits.
			var signal = new AsyncEvent(1);
			Assert.True(await signal.Wait(CancellationToken.None));

			var waiting = signal.Wait(CancellationToken.None);
			Assert.False(waiting.IsCompleted);
			signal.Release();
			Assert.True(await waiting.WaitAsync(TimeSpan.FromSeconds(5)));

			var queued = new[] { signal.Wait(CancellationToken.None), signal.Wait(CancellationToken.None) };
			Assert.False(queued[0].IsCompleted);
			// Releasing three hands two counts to the queued waiters and keeps one. So the next
			// Wait completes and the one after it waits.
			signal.Release(3);
			Assert.Equal(new[] { true, true }, await Task.WhenAll(queued).WaitAsync(TimeSpan.FromSeconds(5)));
			Assert.True(await signal.Wait(CancellationToken.None));
			Assert.False(signal.Wait(CancellationToken.None).IsCompleted);

			// A cancelled token makes Wait return false instead of throwing.
			Assert.False(await signal.Wait(new CancellationToken(true)));
		}

		[Fact]
		public void SynchronizableExclusiveLock_writes_only_when_the_read_says_no()
		{
			var items = new List<int>();
			var syncLock = new SynchronizableExclusiveLock<List<int>>(items);

			// Write returns the read's result and runs the writer only when that result is false.
			// The first call adds 1 and returns false; the second finds 1 and returns true, so
			// Count stays 1.
			Assert.False(syncLock.Write(-1, l => l.Contains(1), l => l.Add(1)));
			Assert.True(syncLock.Write(-1, l => l.Contains(1), l => l.Add(1)));
			Assert.Equal(1, syncLock.Read(-1, l => l.Count));

			var entered = new ManualResetEventSlim();
			using (syncLock.CreateWriterScope(-1))
			{
				// Setting entered before Read means the assertion below checks a reader that has
				// started and is blocked by the writer scope, not one that was never scheduled.
				var reader = Task.Run(() => { entered.Set(); return syncLock.Read(-1, l => l.Count); });
				entered.Wait();
				Assert.False(reader.Wait(50));
			}
		}

		[Fact]
		public async Task LazyAsync_runs_its_factory_once()
		{
			var runs = 0;
			// The 20 ms delay keeps the first run pending while the second call arrives, so both
			// calls get 1 and runs stays 1.
			var lazy = new LazyAsync<int>(async ct => { await Task.Delay(20); return ++runs; });

			var results = await Task.WhenAll(lazy.GetOrCreateValue(CancellationToken.None), lazy.GetOrCreateValue(CancellationToken.None));

			Assert.Equal(new[] { 1, 1 }, results);
			Assert.True(lazy.IsValueCreated);
			Assert.Equal(1, runs);
		}

		[Fact]
		public async Task AsyncReference_replays_the_current_value_and_clears_only_its_own()
		{
			var reference = new AsyncReference<string>("a", Scheduler.Immediate);
			Assert.Equal("a", await reference.GetAndObserve().FirstAsync());

			await reference.Update(CancellationToken.None, (ct, v) => Task.FromResult(v + "b"));
			Assert.Equal("ab", await reference.GetAndObserve().FirstAsync());

			// Clears only when the current value equals the given one: "x" leaves "ab" in place,
			// and "ab" clears it to null.
			Assert.False(await reference.CompareClear(CancellationToken.None, "x"));
			Assert.True(await reference.CompareClear(CancellationToken.None, "ab"));
			Assert.Null(reference.Value);
		}

		[Fact]
		public void SchedulerSynchronizationContext_posts_to_the_scheduler_and_sends_in_place()
		{
			// TestScheduler runs queued work only on Start, which shows that Post defers the
			// callback.
			var scheduler = new Microsoft.Reactive.Testing.TestScheduler();
			var context = new SchedulerSynchronizationContext(scheduler);
			var posted = false;
			context.Post(_ => posted = true, null);
			Assert.False(posted);
			scheduler.Start();
			Assert.True(posted);

			var sent = false;
			context.Send(_ => sent = true, null);
			Assert.True(sent);
			// Send runs the callback inline, and the exception it throws is kept in Exception
			// instead of reaching the caller.
			context.Send(_ => throw new InvalidOperationException("kept"), null);
			Assert.Equal("kept", context.Exception.Message);
		}
	}
}
