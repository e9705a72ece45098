/*
 * TO MERGE: the helper that owns Views/Extensions may write these too; keep one form.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Views.Extensions
{
	public static class FrameworkElementLoadedExtensions
	{
		/// <summary>
		/// Whether the element is loaded: the given state first, then true on each Loaded and false on each Unloaded.
		/// </summary>
		public static IObservable<bool> ObserveIsLoaded(this IFrameworkElement element, bool isLoaded)
		{
			return Observable.Merge(
					Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true),
					element.ObserveUnloaded().Select(_ => false))
				.StartWith(isLoaded);
		}

		/// <summary>
		/// Each Unloaded of the element.
		/// </summary>
		public static IObservable<Unit> ObserveUnloaded(this IFrameworkElement element)
		{
			return Observable
				.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h)
				.Select(_ => Unit.Default);
		}
	}
}
