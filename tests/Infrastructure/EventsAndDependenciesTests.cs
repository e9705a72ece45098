/*
 * Exercises the event managers and dependencies. SingleSchedulerEventManager queues each raise on
 * its scheduler and passes its owner as sender. When serialRaise is set, a later raise replaces
 * one still queued, and disposing the manager drops a raise that has not yet run. EventManager
 * calls each handler on the synchronization context that was current when the handler was added. A
 * CompositeDependency turns a child's invalidation, or its own, into PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Reactive.Testing;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Events;
using velneNex.Umbrella.Threading;
using Xunit;

namespace velneNex.Umbrella.Tests.Infrastructure
{
	public class EventsAndDependenciesTests
	{
		[Fact]
		public void SingleSchedulerEventManager_raises_on_its_scheduler_with_the_owner_as_sender()
		{
			var scheduler = new TestScheduler();
			var owner = new object();
			var manager = new SingleSchedulerEventManager<int>(owner, scheduler);
			var received = new List<(object, int)>();
			EventHandler<int> handler = (s, e) => received.Add((s, e));
			// The same delegate is added twice, yet the later assertion expects a single entry, so
			// a repeated Add of one handler gives no second call.
			manager.Add(handler);
			manager.Add(handler);

			// Raise only schedules the call; nothing reaches the handler until the TestScheduler
			// is started.
			manager.Raise(() => 1);
			Assert.Empty(received);
			scheduler.Start();
			Assert.Equal(new[] { (owner, 1) }, received);

			manager.Dispose();
			// Once disposed, the manager refuses new handlers with ObjectDisposedException.
			Assert.Throws<ObjectDisposedException>(() => manager.Add(handler));
		}

		[Fact]
		public void A_serial_raise_replaces_the_one_not_yet_run()
		{
			var scheduler = new TestScheduler();
			var received = new List<int>();
			var manager = new SingleSchedulerEventManager<int>(this, scheduler, serialRaise: true);
			manager.Add((s, e) => received.Add(e));
			manager.Raise(() => 1);
			// With serialRaise, this raise replaces the one for 1 that has not run yet, so only 2
			// is received.
			manager.Raise(() => 2);
			scheduler.Start();
			Assert.Equal(new[] { 2 }, received);

			var pending = new SingleSchedulerEventManager<int>(this, scheduler);
			pending.Add((s, e) => received.Add(e));
			pending.Raise(() => 3);
			// Disposing before the scheduler runs drops the queued raise for 3, so the list still
			// holds only 2.
			pending.Dispose();
			scheduler.Start();
			Assert.Equal(new[] { 2 }, received);
		}

		[Fact]
		public void EventManager_raises_each_handler_on_the_context_it_was_added_on()
		{
			var scheduler = new TestScheduler();
			var received = new List<string>();
			var manager = new EventManager<string>(this);
			// The null context is set only within the using scope, so this handler is recorded as
			// having no context.
			using (SynchronizatioContextHelper.ScopedSet(null))
			{
				manager.Add((s, e) => received.Add("no context " + e));
			}
			using (SynchronizatioContextHelper.ScopedSet(scheduler.ToSynchronizationContext()))
			{
				manager.Add((s, e) => received.Add("context " + e));
			}

			// The handler added without a context runs inline during Raise, while the one added
			// under the scheduler's context waits until the scheduler is started.
			manager.Raise(() => "a");
			Assert.Equal(new[] { "no context a" }, received);
			scheduler.Start();
			Assert.Equal(new[] { "no context a", "context a" }, received);
		}

		[Fact]
		public void Dependencies_raise_PropertyChanged_when_invalidated()
		{
			var child = new Dependency();
			var composite = new CompositeDependency(child, new Dependency());
			var raised = 0;
			composite.PropertyChanged += (s, e) => raised++;

			// Invalidating one child raises the composite's PropertyChanged once; invalidating the
			// composite itself raises it a second time.
			child.Invalidate();
			Assert.Equal(1, raised);
			composite.Invalidate();
			Assert.Equal(2, raised);
		}
	}
}
