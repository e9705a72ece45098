/*
 * Keeps an IList<TItemTarget> in step with source changes using only IList members, converting
 * each source item with a factory.
 */
using velneNex.Umbrella.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Utilities.CollectionSynchronizer
{
	public class ListInterfaceSynchronizationStrategy<TItemSource, TItemTarget> : ICollectionSynchronizationStrategy<TItemSource>
	{
		private readonly IList<TItemTarget> _target;
		private readonly Func<TItemSource, TItemTarget> _targetItemFactory;

		public ListInterfaceSynchronizationStrategy(IList<TItemTarget> target, Func<TItemSource, TItemTarget> targetItemFactory)
		{
			_target = target;
			_targetItemFactory = targetItemFactory;
		}

		public void Reset(IList<TItemSource> newValues)
		{
			_target.Clear();
			_target.AddRange(newValues.Select(_targetItemFactory));
		}

		public void Add(IList<TItemSource> values, int startingIndex)
		{
			if (startingIndex < 0)
			{
				// A negative index means append at the current end.
				startingIndex = _target.Count;
			}
			var count = values.Count;
			for (var i = 0; i < count; i++)
			{
				_target.Insert(i + startingIndex, _targetItemFactory(values[i]));
			}
		}

		public void Remove(int startingIndex, int itemsCount)
		{
			for (var i = 0; i < itemsCount; i++)
			{
				// Each removal shifts later items down, so the same index is removed itemsCount
				// times.
				_target.RemoveAt(startingIndex);
			}
		}

		public void Replace(IList<TItemSource> newValues, int startingIndex)
		{
			for (var i = 0; i < newValues.Count; i++)
			{
				// Items are overwritten in place through the indexer, so the list length does not
				// change.
				_target[i + startingIndex] = _targetItemFactory(newValues[i]);
			}
		}

		public void Move(IList<TItemSource> values, int oldStartingIndex, int newStartingIndex)
		{
			// The moved items are copied before removal and reinserted unchanged, without calling
			// the factory.
			var moved = _target.Skip(oldStartingIndex).Take(values.Count).ToList();
			Remove(oldStartingIndex, values.Count);
			for (var i = 0; i < moved.Count; i++)
			{
				_target.Insert(newStartingIndex + i, moved[i]);
			}
		}
	}
}
