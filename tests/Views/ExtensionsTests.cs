/*
 * Checks that SubscribeToElement holds a subscription to its source only while the element is
 * loaded. Setting and clearing Window.Current.Content loads and unloads the element, and the
 * counter shows the live subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using velneNex.Umbrella.Views.Extensions;
using Windows.UI.Xaml;
using Xunit;

namespace velneNex.Umbrella.Tests.Views
{
	public class ExtensionsTests
	{
		[Fact]
		public void SubscribeToElement_runs_its_source_only_while_the_element_is_loaded()
		{
			var element = new FrameworkElement();
			var subscribed = 0;
			var source = Observable.Create<int>(o =>
			{
				subscribed++;
				o.OnNext(subscribed);
				return () => subscribed--;
			});
			var received = new List<int>();
			// With ResubscribeOnLoadEvenIfCompleted, each load subscribes again and each unload
			// disposes. The counter is back at 0 before the second load, so both subscriptions
			// emit 1, which gives [1, 1].
			using (source.SubscribeToElement(element, received.Add, e => { }, options: SubscribeToElementOptions.ResubscribeOnLoadEvenIfCompleted))
			{
				Assert.Equal(0, subscribed);
				Window.Current.Content = element;
				Assert.Equal(1, subscribed);
				Window.Current.Content = null;
				Assert.Equal(0, subscribed);
				Window.Current.Content = element;
				Assert.Equal(new[] { 1, 1 }, received);
			}
			// Disposing the returned handle also ends the subscription that was live.
			Assert.Equal(0, subscribed);
			Window.Current.Content = null;

			// With no options, the first load still subscribes.
			using (source.SubscribeToElement(element, received.Add, e => { }, options: SubscribeToElementOptions.None))
			{
				Assert.Equal(0, subscribed);
				Window.Current.Content = element;
				Assert.Equal(1, subscribed);
			}
			Window.Current.Content = null;
		}
	}
}
