using System;
using System.Reactive;
using System.Reactive.Linq;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Views.Extensions
{
	public static class FrameworkElementExtensions
	{
		/// <summary>
		/// Whether the element is loaded: the given initial state, then true on each Loaded and false on each Unloaded.
		/// </summary>
		public static IObservable<bool> ObserveIsLoaded(this IFrameworkElement element, bool isLoaded)
		{
			return Observable.Merge(
					Observable.FromEvent<RoutedEventHandler, bool>(h => (s, e) => h(true), h => element.Loaded += h, h => element.Loaded -= h),
					Observable.FromEvent<RoutedEventHandler, bool>(h => (s, e) => h(false), h => element.Unloaded += h, h => element.Unloaded -= h))
				.StartWith(isLoaded);
		}

		/// <summary>
		/// Yields each time the element is unloaded.
		/// </summary>
		public static IObservable<Unit> ObserveUnloaded(this IFrameworkElement element)
		{
			return Observable.FromEvent<RoutedEventHandler, Unit>(h => (s, e) => h(Unit.Default), h => element.Unloaded += h, h => element.Unloaded -= h);
		}
	}
}
