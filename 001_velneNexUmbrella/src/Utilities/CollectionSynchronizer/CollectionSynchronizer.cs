/*
 * Mirrors changes of a source sequence into an ICollectionSynchronizationStrategy and reports each
 * handled change through CollectionChanged. The constructor subscribes to
 * INotifyCollectionChanged, or failing that IObservableVector, and then resets the strategy with a
 * snapshot of the source. A source offering neither interface gets only that initial reset. Each
 * change event becomes one strategy call (Reset, Add, Remove, Move or Replace) before a Unit is
 * pushed to the subject. Dispose ends the subscription first and then the subject.
 */
using velneNex.Umbrella.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Windows.Foundation.Collections;

namespace velneNex.Umbrella.Utilities.CollectionSynchronizer
{
	public class CollectionSynchronizer<TItemSource> : IDisposable
	{
		private readonly IEnumerable<TItemSource> _source;
		private readonly ICollectionSynchronizationStrategy<TItemSource> _updateStrategy;

		public CollectionSynchronizer(IEnumerable<TItemSource> source, ICollectionSynchronizationStrategy<TItemSource> updateStrategy)
		{
			_source = source;
			_updateStrategy = updateStrategy;

			// INotifyCollectionChanged takes precedence when the source implements both
			// interfaces.
			var ncc = source as INotifyCollectionChanged;
			if (ncc != null)
			{
				SubscribeTo(ncc);
			}
			else
			{
				var obsVector = source as IObservableVector<TItemSource>;
				if (obsVector != null)
				{
					SubscribeTo(obsVector);
				}
			}

			// The snapshot is taken after subscribing, so the strategy starts from the source's
			// contents at this point.
			_updateStrategy.Reset(_source.ToList());
		}

		IDisposable _subscription;

		public IObservable<Unit> CollectionChanged
		{
			get { return _collectionChanged; }
		}

		private readonly Subject<Unit> _collectionChanged = new Subject<Unit>();

		void SubscribeTo(INotifyCollectionChanged ncc)
		{
			_subscription = ncc.ObserveCollection()
				.Do(args =>
				{
					switch (args.Action)
					{
						case NotifyCollectionChangedAction.Reset:
							// Reset events carry no items, so the whole source is copied again.
							_updateStrategy.Reset(_source.ToList());
							return;

						case NotifyCollectionChangedAction.Remove:
							_updateStrategy.Remove(args.OldStartingIndex, args.OldItems.Count);
							return;

						case NotifyCollectionChangedAction.Move:
							_updateStrategy.Move(args.NewItems.Cast<TItemSource>().ToList(), args.OldStartingIndex, args.NewStartingIndex);
							return;

						case NotifyCollectionChangedAction.Add:
							_updateStrategy.Add(args.NewItems.Cast<TItemSource>().ToList(), args.NewStartingIndex);
							return;

						case NotifyCollectionChangedAction.Replace:
							_updateStrategy.Replace(args.NewItems.Cast<TItemSource>().ToList(), args.NewStartingIndex);
							return;

						default:
							// An exception here ends the subscription through its error handler,
							// which only logs it, so later changes are no longer mirrored.
							throw new ArgumentOutOfRangeException("args", "unknown NotifyCollectionChangedAction");
					}
				})
				.Do(_ => _collectionChanged.OnNext())
				.Subscribe(_ => { },
				e => this.Log().Error("CollectionChanged subscription failed.", e));
		}

		void SubscribeTo(IObservableVector<TItemSource> obsVector)
		{
			_subscription = obsVector.ObserveVectorChanged()
				.Do(args =>
				{
					var vector = args.Sender;
					var cargs = args.EventArgs;
					switch (cargs.CollectionChange)
					{
						case CollectionChange.Reset:
							_updateStrategy.Reset(vector);
							return;

						case CollectionChange.ItemInserted:
							// VectorChanged arguments carry only an index, so the inserted item is
							// read back from the vector at that position.
							_updateStrategy.Add(new[] { vector[(int)cargs.Index] }, (int)cargs.Index);
							return;

						case CollectionChange.ItemRemoved:
							_updateStrategy.Remove((int)cargs.Index, 1);
							return;

						case CollectionChange.ItemChanged:
							_updateStrategy.Replace(new[] { vector[(int)cargs.Index] }, (int)cargs.Index);
							return;

						default:
							throw new ArgumentOutOfRangeException("args", "unknown CollectionChange value");
					}
				})
				.Do(_ => _collectionChanged.OnNext())
				.Subscribe(_ => { },
				e => this.Log().Error("VectorChanged subscription failed.", e));
		}

		public void Dispose()
		{
			_subscription.SafeDispose();
			_collectionChanged.Dispose();
		}
	}
}
