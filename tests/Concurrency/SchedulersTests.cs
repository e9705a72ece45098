/*
 * Tests the scheduler extensions and helper schedulers: named and error-handling wrappers, gates
 * that hold work until an async value completes, the default and injected schedulers, batching,
 * SynchronizationContext conversion and the logical call context. Two private fakes serve as
 * targets. DisposableScheduler reports its own disposal, and RecordingScheduler keeps scheduled
 * work so the test decides when that work runs. Most tests use Scheduler.Immediate or
 * TestScheduler, so work runs on the test thread at a known moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Reactive.Testing;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using Windows.UI.Core;
using Xunit;

namespace velneNex.Umbrella.Tests.Concurrency
{
	public class SchedulersTests
	{
		[Fact]
		public void Named_layers_give_a_dotted_name_and_AsSafe_hands_errors_to_onError()
		{
			var named = Scheduler.Immediate.Named("ui").Named("io");
			// Names stack outward with dots: naming "ui" and then "io" gives "ui.io".
			Assert.Equal("ui.io", named.GetFullName());
			// Calling Named through IScheduler on a scheduler that already has a name returns that
			// same instance unchanged.
			Assert.Same(named, ((IScheduler)named).Named("ignored"));

			var errors = new List<Exception>();
			var safe = named.AsSafe(errors.Add);
			Assert.Equal("ui.io.AsSafe()", safe.GetFullName());
			// The immediate scheduler runs the work at once. AsSafe catches the throw and passes
			// it to errors.Add, so Schedule returns normally.
			safe.Schedule(() => throw new InvalidOperationException("boom"));
			Assert.Equal("boom", errors.Single().Message);

			var swallowing = Scheduler.Immediate.AsSafe();
			// With no handler the exception is swallowed; the test passes only if this call does
			// not throw.
			swallowing.Schedule(() => throw new InvalidOperationException());
		}

		[Fact]
		public void Gated_scheduler_runs_work_once_the_gate_completes_and_is_disposed_by_a_gate_error()
		{
			var gate = new AsyncSubject<bool>();
			var ran = new List<string>();
			// Work scheduled while the gate's async value has not completed is held back.
			var gated = Scheduler.Immediate.Gated(gate.AsAsyncValue(), "gated");
			gated.Schedule(() => ran.Add("first"));
			// This item is disposed before the gate opens, so it never runs.
			gated.Schedule(() => ran.Add("cancelled")).Dispose();
			Assert.Empty(ran);

			gate.OnNext(true);
			// Completing the gate releases the held item; the disposed one stays dropped.
			gate.OnCompleted();
			Assert.Equal(new[] { "first" }, ran);
			// Once the gate is open, work passes straight through to the immediate scheduler.
			gated.Schedule(() => ran.Add("after"));
			Assert.Equal(new[] { "first", "after" }, ran);

			// A gate that has already completed lets work through at once.
			var completed = Scheduler.Immediate.Gated(AsyncValue.Return(1, Scheduler.Immediate));
			completed.Schedule(() => ran.Add("open at once"));
			Assert.Equal("open at once", ran.Last());

			var delayedGate = new AsyncSubject<bool>();
			var clock = new TestScheduler();
			var delayed = clock.Gated(delayedGate.AsAsyncValue()).Schedule(TimeSpan.FromSeconds(1), () => ran.Add("disposed after opening"));
			delayedGate.OnNext(true);
			delayedGate.OnCompleted();
			// The handle is disposed after the gate opened but before the 1 s virtual due time,
			// and that must still cancel the item already passed to the inner scheduler.
			delayed.Dispose();
			clock.Start();
			Assert.DoesNotContain("disposed after opening", ran);

			var failing = new AsyncSubject<bool>();
			var inner = new TestScheduler();
			var innerDisposed = false;
			// When the gate fails, the inner scheduler is disposed and the held work is dropped.
			// inner.Start runs anything still queued, which shows "never" was not passed on.
			var gatedOnDisposable = new DisposableScheduler(inner, () => innerDisposed = true).Gated(failing.AsAsyncValue());
			gatedOnDisposable.Schedule(() => ran.Add("never"));
			failing.OnError(new InvalidOperationException());
			inner.Start();
			Assert.True(innerDisposed);
			Assert.DoesNotContain("never", ran);
		}

		/// <summary>
		/// Forwards every call to the inner scheduler and runs the callback on Dispose, so a test
		/// can see that disposal happened.
		/// </summary>
		private class DisposableScheduler : IScheduler, IDisposable
		{
			private readonly IScheduler _inner;
			private readonly Action _onDispose;

			public DisposableScheduler(IScheduler inner, Action onDispose)
			{
				_inner = inner;
				_onDispose = onDispose;
			}

			public DateTimeOffset Now => _inner.Now;
			public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => _inner.Schedule(state, action);
			public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) => _inner.Schedule(state, dueTime, action);
			public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => _inner.Schedule(state, dueTime, action);
			public void Dispose() => _onDispose();
		}

		[Fact]
		public async Task Default_follows_the_provider_and_the_dispatcher_is_found_on_its_thread_only()
		{
			TestApp.Setup();
			Assert.Same(Scheduler.Default, Schedulers.Default);

			// A thread-pool thread has no dispatcher, so the lookup gives null.
			Assert.Null(await Task.Run(() => Schedulers.FindCurrentDispatcher()));
			Assert.Same(TestApp.UIThread, TestApp.OnUIThread(() => Schedulers.FindCurrentDispatcher()));

			var schedulers = TestApp.Context.GetInstance<ISchedulers>();
			Assert.True(await Observable.Start(() => CoreDispatcher.Main.HasThreadAccess, schedulers.Dispatcher));
			Assert.False(await Observable.Start(() => CoreDispatcher.Main.HasThreadAccess, schedulers.ThreadPool));
			var thread = Thread.CurrentThread;
			var ranOn = (Thread)null;
			// The Immediate scheduler runs the work synchronously on the calling thread.
			schedulers.Immediate.Schedule(() => ranOn = Thread.CurrentThread);
			Assert.Same(thread, ranOn);
		}

		[Fact]
		public void BatchScheduler_runs_the_work_scheduled_before_its_target_runs_in_one_target_run()
		{
			var target = new RecordingScheduler();
			var batch = new BatchScheduler(target);
			var ran = new List<int>();
			batch.Schedule(() => ran.Add(1));
			batch.Schedule(() => ran.Add(2));
			// The first Schedule asks the target once; later calls join the same pending batch,
			// and the disposed third item is dropped from it.
			batch.Schedule(() => ran.Add(3)).Dispose();

			Assert.Single(target.Actions);
			// Running the target's single action runs items 1 and 2 together.
			target.Actions[0]();
			Assert.Equal(new[] { 1, 2 }, ran);

			// Once the batch has run, the next item starts a new batch, which makes a second
			// target call.
			batch.Schedule(() => ran.Add(4));
			Assert.Equal(2, target.Actions.Count);
		}

		/// <summary>
		/// Records each action without running it. Due times are ignored, so delayed work is
		/// recorded just like immediate work.
		/// </summary>
		private class RecordingScheduler : IScheduler
		{
			public readonly List<Action> Actions = new List<Action>();

			public DateTimeOffset Now => DateTimeOffset.Now;

			public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			{
				Actions.Add(() => action(this, state));
				return Disposable.Empty;
			}

			public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) => Schedule(state, action);
			public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Schedule(state, action);
		}

		[Fact]
		public void ToSynchronizationContext_posts_to_the_scheduler_and_sends_and_rethrows()
		{
			var scheduler = new TestScheduler();
			var context = scheduler.ToSynchronizationContext();
			var posted = false;
			context.Post(_ => posted = true, null);
			// Post only queues the delegate on the TestScheduler, which runs it at Start.
			Assert.False(posted);
			scheduler.Start();
			Assert.True(posted);

			var loop = new EventLoopScheduler();
			var loopContext = loop.ToSynchronizationContext();
			var sentOn = (Thread)null;
			loopContext.Send(_ => sentOn = Thread.CurrentThread, null);
			// Send has already run the delegate on the loop's thread when it returns, since sentOn
			// is set right after the call.
			Assert.NotNull(sentOn);
			Assert.NotSame(Thread.CurrentThread, sentOn);
			// An exception thrown on the loop thread is rethrown from Send on the caller.
			Assert.Throws<InvalidOperationException>(() => loopContext.Send(_ => throw new InvalidOperationException(), null));
			loop.Dispose();
		}

		private class Counter : ICallContextData
		{
			public int Value;
		}

		[Fact]
		public void LogicalCallContext_keeps_the_data_of_a_slot()
		{
			// SetData passes the slot's previous value to the factory. The first call sees null,
			// so `?.` yields null and `?? 1` gives 1; the second sees 1 and gives 2.
			LogicalCallContext.SetData("count", previous => new Counter { Value = ((Counter)previous)?.Value + 1 ?? 1 });
			LogicalCallContext.SetData("count", previous => new Counter { Value = ((Counter)previous)?.Value + 1 ?? 1 });
			Assert.Equal(2, LogicalCallContext.FindData<Counter>("count").Value);
			// A slot that was never set gives null.
			Assert.Null(LogicalCallContext.FindData<Counter>("other"));
		}
	}
}
