/*
 * Runs an observable only while a screen element is loaded, and drops its subscription while the
 * element is unloaded. SubscribeToElement reads the option flags, builds a stream of loaded states
 * from the element through GetIsLoadedObservable, and switches to the source on each load. Unless
 * resubscribing is asked for, the whole chain also ends once the source completes or fails.
 * Nothing is subscribed until the returned disposable exists, and disposing it stops everything.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Extensions;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Views.Extensions
{
	public static class ObservableExtensions
	{
		private static IObservable<bool> GetIsLoadedObservable(IFrameworkElement element, bool mustStartLoaded, bool detectIsLoaded)
		{
			// When detectIsLoaded is set, the loaded state is taken from whether the element's
			// Android view currently has a parent. Otherwise the caller's mustStartLoaded is used,
			// and both reach ObserveIsLoaded.
			var detectedIsLoaded = (element as Android.Views.View).Parent != null;
			return element.ObserveIsLoaded(detectIsLoaded ? detectedIsLoaded : mustStartLoaded);
		}

		public static IDisposable SubscribeToElement<T>(this IObservable<T> source, IFrameworkElement element, Action<T> onNext, Action<Exception> onError, Action onCompleted = null, SubscribeToElementOptions options = SubscribeToElementOptions.Default)
		{
			// Substitutes Actions.Null when onCompleted is omitted, then delegates to the observer
			// overload.
			return source.SubscribeToElement(element, Observer.Create<T>(onNext, onError, onCompleted ?? Actions.Null), options);
		}

		public static IDisposable SubscribeToElement<T>(this IObservable<T> source, IFrameworkElement element, IObserver<T> observer, SubscribeToElementOptions options = SubscribeToElementOptions.Default)
		{
			// Each flag is tested on its own with a bitwise AND, so options can be combined.
			var shouldSubscribeOnLoad = (options & SubscribeToElementOptions.StartLoaded) == SubscribeToElementOptions.StartLoaded;
			var keepResubscribing = (options & SubscribeToElementOptions.ResubscribeOnLoadEvenIfCompleted) == SubscribeToElementOptions.ResubscribeOnLoadEvenIfCompleted;
			var detectIsLoaded = (options & SubscribeToElementOptions.DetectIsLoaded) == SubscribeToElementOptions.DetectIsLoaded;

			var sourceEnded = new Subject<Unit>();
			var subscribeOnLoad = GetIsLoadedObservable(element, shouldSubscribeOnLoad, detectIsLoaded)
				.DistinctUntilChanged() // we filter any duplicated event, ex: on Android all sequence are done on unloading view (e.g. OnSizeChanged (always?) and OnWindowVisibilityChanged)
				.SelectManyDisposePrevious(loaded => loaded ? source.Do(_ => { }, () => sourceEnded.OnNext(Unit.Default)) : Observable.Empty<T>(Scheduler.Immediate))
			;

			if(!keepResubscribing)
			{
				// This will complete the returned observable after the subscription of source made on load completes!
				// in this scenario, we'll eventually miss some elements we could have received on next subscriptions (e.g. subscription duration doesn't cover the element lifetime)
				subscribeOnLoad = subscribeOnLoad
					.TakeUntil(sourceEnded) // so source is completed
				;
			}

			// Only this call starts the chain; the returned handle disposes both the loaded-state
			// stream and the current source subscription.
			return subscribeOnLoad.Subscribe(observer);
		}
	}
}
