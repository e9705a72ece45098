/*
 * Turns collection change notifications into Rx streams: raw change events, a stream that re-emits
 * a collection whenever it changes, and one that follows whichever collection an outer stream
 * currently supplies. ObserveCollection is the base the ObserveEnumerable overloads build on. The
 * SubscribeEachItem overloads pass their arguments to CollectionItemObservable and return it as
 * the handle.
 */
using velneNex.Umbrella.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
namespace velneNex.Umbrella.Extensions
{
	public static class NotifyCollectionChangedExtensions
	{
		public static IObservable<NotifyCollectionChangedEventArgs> ObserveCollection(this INotifyCollectionChanged source)
		{
			// The handler is attached to CollectionChanged when a subscriber arrives and detached
			// when that subscription is disposed. Only the event args are passed on.
			return Observable.Select<EventPattern<NotifyCollectionChangedEventArgs>, NotifyCollectionChangedEventArgs>(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>((EventHandler<NotifyCollectionChangedEventArgs> h) => new NotifyCollectionChangedEventHandler(h.Invoke), delegate(NotifyCollectionChangedEventHandler h)
			{
				source.CollectionChanged += h;
			}, delegate(NotifyCollectionChangedEventHandler h)
			{
				source.CollectionChanged -= h;
			}), (EventPattern<NotifyCollectionChangedEventArgs> args) => args.EventArgs);
		}
		public static IObservable<IEnumerable> ObserveEnumerable(this IEnumerable enumerable)
		{
			INotifyCollectionChanged notifyCollectionChanged = enumerable as INotifyCollectionChanged;
			// A collection without change notification emits once and completes. A notifying one
			// emits at once, then emits the same instance after every change, and never completes
			// on its own.
			if (notifyCollectionChanged == null)
			{
				return Observable.Return<IEnumerable>(enumerable);
			}
			return Observable.StartWith<IEnumerable>(Observable.Select<NotifyCollectionChangedEventArgs, IEnumerable>(notifyCollectionChanged.ObserveCollection(), (NotifyCollectionChangedEventArgs _) => enumerable), new IEnumerable[]
			{
				enumerable
			});
		}

		public static IObservable<IEnumerable<T>> ObserveEnumerable<T>(this IEnumerable<T> enumerable)
		{
			INotifyCollectionChanged notifyCollectionChanged = enumerable as INotifyCollectionChanged;
			if (notifyCollectionChanged == null)
			{
				return Observable.Return<IEnumerable<T>>(enumerable);
			}
			return Observable.StartWith<IEnumerable<T>>(Observable.Select<NotifyCollectionChangedEventArgs, IEnumerable<T>>(notifyCollectionChanged.ObserveCollection(), (NotifyCollectionChangedEventArgs _) => enumerable), new IEnumerable<T>[]
			{
				enumerable
			});
		}
		public static IObservable<IEnumerable<T>> ObserveEnumerable<T>(this IObservable<IEnumerable<T>> observable)
		{
			return observable.ObserveEnumerable(1);
		}
		public static IObservable<IEnumerable<T>> ObserveEnumerable<T>(this IObservable<IEnumerable<T>> observable, int skipBeforeUnsubscribe)
		{
			// Each collection from observable is followed until TakeUntil's own subscription to
			// observable has skipped skipBeforeUnsubscribe values and sees the next one. With 1
			// and a source that replays its current value on subscribe, the replay is skipped, so
			// the next new collection ends the old one.
			return Observable.SelectMany<IEnumerable<T>, IEnumerable<T>>(observable, (IEnumerable<T> enumerable) => Observable.TakeUntil<IEnumerable<T>, IEnumerable<T>>(enumerable.ObserveEnumerable<T>(), observable.Skip(skipBeforeUnsubscribe)));
		}
		public static IDisposable SubscribeEachItem<TItem>(this INotifyCollectionChanged source, Func<TItem, IDisposable> subscriptionFactory)
		{
			return new CollectionItemObservable<TItem>(source, subscriptionFactory);
		}
		public static IDisposable SubscribeEachItem<TItem>(this IObservable<INotifyCollectionChanged> source, Func<TItem, IDisposable> subscriptionFactory)
		{
			return new CollectionItemObservable<TItem>(source, subscriptionFactory);
		}
	}

}
