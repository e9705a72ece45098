/*
 * Checks that properties attached through the builder, one from a plain value and one from a
 * Subject, appear in the view model's indexer. A value pushed on the subject raises
 * PropertyChanged with the name "Item[Count]".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class ViewModelTests
	{
		private class Counter : ViewModelBase
		{
			public readonly Subject<int> Counts = new Subject<int>();

			public Counter()
			{
				Build(vmb => vmb.Properties(pb => pb
					.Attach("Title", () => "x")
					.Attach("Count", () => Counts.AsObservable())));
			}
		}

		private static async Task Until(Func<bool> condition)
		{
			for (var i = 0; i < 250 && !condition(); i++)
			{
				await Task.Delay(20);
			}
			Assert.True(condition());
		}

		[Fact]
		public async Task Attached_properties_fill_the_indexer_and_raise_PropertyChanged()
		{
			TestApp.Setup();
			var vm = new Counter();
			var changes = new List<string>();
			((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => { lock (changes) changes.Add(e.PropertyName); };
			vm.ServiceLocator = TestApp.Context;

			await Until(() => "x".Equals(vm["Title"]));
			// Waits until the property has subscribed to Counts, because a Subject does not replay
			// and an earlier OnNext would be lost.
			await Until(() => vm.Counts.HasObservers);
			vm.Counts.OnNext(3);
			await Until(() => 3.Equals(vm["Count"]));
			await Until(() => { lock (changes) return changes.Contains("Item[Count]"); });
		}
	}
}
