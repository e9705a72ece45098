/*
 * Keeps one subscription per item of a collection: the factory runs for each item present and
 * for each item added, and the subscription of an item is disposed when the item leaves. With an
 * observable of collections, the latest collection is followed and the previous one released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Collections
{
	public class CollectionItemObservable<TItem> : IDisposable
	{
		private readonly Func<TItem, IDisposable> _subscriptionFactory;
		/// <summary>
		/// Holds the item subscriptions of the current collection. Giving it a new one disposes the
		/// previous one.
		/// </summary>
		private readonly SerialDisposable _collectionSubscription = new SerialDisposable();
		private readonly IDisposable _sourceSubscription;

		public CollectionItemObservable(INotifyCollectionChanged source, Func<TItem, IDisposable> subscriptionFactory)
			: this(Observable.Return(source), subscriptionFactory)
		{
		}

		public CollectionItemObservable(IObservable<INotifyCollectionChanged> source, Func<TItem, IDisposable> subscriptionFactory)
		{
			_subscriptionFactory = subscriptionFactory;
			// Each collection that the source emits replaces the subscriptions of the one before.
			// With the single-collection constructor, Observable.Return emits just once.
			_sourceSubscription = source.Subscribe(collection => _collectionSubscription.Disposable = SubscribeItems(collection));
		}

		private IDisposable SubscribeItems(INotifyCollectionChanged collection)
		{
			// Pairs each item with its subscription. An item present twice gets two entries.
			var subscriptions = new List<KeyValuePair<TItem, IDisposable>>();

			Action<IEnumerable> add = items => subscriptions.AddRange(items.OfType<TItem>().Select(item => new KeyValuePair<TItem, IDisposable>(item, _subscriptionFactory(item))));
			Action<IEnumerable> remove = items =>
			{
				foreach (var item in items.OfType<TItem>())
				{
					// Removes one entry per removed item. If an equal item was added twice and
					// removed once, one subscription remains.
					var index = subscriptions.FindIndex(s => Equals(s.Key, item));
					if (index >= 0)
					{
						subscriptions[index].Value.Dispose();
						subscriptions.RemoveAt(index);
					}
				}
			};
			Action clear = () =>
			{
				subscriptions.ForEach(s => s.Value.Dispose());
				subscriptions.Clear();
			};

			NotifyCollectionChangedEventHandler handler = (sender, e) =>
			{
				lock (subscriptions)
				{
					// A reset carries no old items, so every subscription is dropped and the
					// collection is read again.
					if (e.Action == NotifyCollectionChangedAction.Reset)
					{
						clear();
						add(collection as IEnumerable ?? new TItem[0]);
					}
					else if (e.Action != NotifyCollectionChangedAction.Move)
					{
						// Remove and Replace dispose the subscriptions of the old items, and Add
						// and Replace subscribe the new items. Move is skipped because the same
						// items stay.
						remove(e.OldItems ?? new TItem[0]);
						add(e.NewItems ?? new TItem[0]);
					}
				}
			};

			lock (subscriptions)
			{
				// Subscribes the items present now. A collection that is not IEnumerable starts
				// with none.
				add(collection as IEnumerable ?? new TItem[0]);
			}
			collection.CollectionChanged += handler;

			return new DisposableAction(() =>
			{
				// Detaches the handler before clearing, so a later event cannot add subscriptions
				// after the clear.
				collection.CollectionChanged -= handler;
				lock (subscriptions)
				{
					clear();
				}
			});
		}

		public void Dispose()
		{
			// Releases the source first, so no new collection can arrive after the current one is
			// disposed.
			_sourceSubscription.Dispose();
			_collectionSubscription.Dispose();
		}
	}
}
