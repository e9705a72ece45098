/*
 * Tests Rx extension operators. Results are turned into lists with ToEnumerable or recorded by a
 * TestScheduler observer at virtual times.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Reactive.Testing;
using velneNex.Umbrella.Extensions;
using Xunit;

namespace velneNex.Umbrella.Tests.Core
{
	public class ObservableExtensionsTests
	{
		[Fact]
		public void WhenEmpty_switches_to_the_fallback_only_for_an_empty_source()
		{
			Assert.Equal(new[] { 5 }, Observable.Empty<int>().WhenEmpty(Observable.Return(5)).ToEnumerable());
			// A non-empty source passes through and the fallback is never used.
			Assert.Equal(new[] { 1 }, Observable.Return(1).WhenEmpty(Observable.Return(5)).ToEnumerable());
		}

		[Fact]
		public void ToObservableWithDelay_emits_on_the_timer()
		{
			var scheduler = new TestScheduler();
			var observer = scheduler.CreateObserver<string>();

			// The first item comes after 1 s and each later one 2 s after the one before, giving
			// 1, 3 and 5 s. Completion follows at 7 s, one interval after the last item.
			new[] { "a", "b", "c" }.ToObservableWithDelay(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), scheduler).Subscribe(observer);
			scheduler.AdvanceTo(TimeSpan.FromSeconds(10).Ticks);

			Assert.Equal(
				new[] { 1, 3, 5 }.Select(s => TimeSpan.FromSeconds(s).Ticks),
				observer.Messages.Where(m => m.Value.HasValue).Select(m => m.Time));
			Assert.Equal(TimeSpan.FromSeconds(7).Ticks, observer.Messages.Last().Time);
		}

		[Fact]
		public void SelectWithPreviousValue_pairs_each_value_with_the_one_before()
		{
			var pairs = new[] { 5, 7, 9 }.ToObservable().SelectWithPreviousValue((p, c) => p + ":" + c).ToEnumerable();
			// The first value is paired with default(int), so it reads "0:5".
			Assert.Equal(new[] { "0:5", "5:7", "7:9" }, pairs);
		}

		[Fact]
		public void MergeException_ends_with_the_error_of_the_exception_stream()
		{
			var source = new Subject<int>();
			var errors = new Subject<InvalidOperationException>();
			var seen = new List<int>();
			Exception error = null;
			source.MergeException(errors).Subscribe(seen.Add, e => error = e);

			source.OnNext(1);
			errors.OnNext(new InvalidOperationException("stop"));
			// An item on the exception stream ends the merged stream with that exception as its
			// error, so 2 is never seen.
			source.OnNext(2);

			Assert.Equal(new[] { 1 }, seen);
			Assert.Equal("stop", error.Message);
		}

		[Fact]
		public void ObserveCollection_reports_the_changes()
		{
			var collection = new ObservableCollection<int>();
			var actions = new List<NotifyCollectionChangedAction>();
			using (collection.ObserveCollection().Subscribe(e => actions.Add(e.Action)))
			{
				collection.Add(1);
				collection.Remove(1);
			}
			// The subscription was disposed, so this Add is not reported.
			collection.Add(2);

			Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove }, actions);
		}

		[Fact]
		public void SubscribeEachItem_keeps_a_subscription_per_item_present()
		{
			var collection = new ObservableCollection<string> { "a" };
			var live = new HashSet<string>();
			// The factory runs for each item present or added. Its disposable is disposed when
			// that item is removed or when the whole subscription is disposed: "a" is subscribed,
			// "b" is added, "a" is removed, leaving only "b".
			var subscription = collection.SubscribeEachItem<string>(item =>
			{
				live.Add(item);
				return new DisposableAction(() => live.Remove(item));
			});

			collection.Add("b");
			collection.Remove("a");
			Assert.Equal(new[] { "b" }, live);

			subscription.Dispose();
			Assert.Empty(live);
		}

		[Fact]
		public void Catch_with_a_filter_handles_only_the_accepted_errors()
		{
			var handled = Observable.Throw<int>(new TimeoutException("t"))
				.Catch<int, TimeoutException>(e => e.Message == "t", e => Observable.Return(9));
			Assert.Equal(new[] { 9 }, handled.ToEnumerable());

			var other = Observable.Throw<int>(new TimeoutException("u"))
				.Catch<int, TimeoutException>(e => e.Message == "t", e => Observable.Return(9));
			// The filter rejects "u", so the error passes through unhandled; ToList forces
			// enumeration so it surfaces.
			Assert.Throws<TimeoutException>(() => other.ToEnumerable().ToList());
		}
	}
}
