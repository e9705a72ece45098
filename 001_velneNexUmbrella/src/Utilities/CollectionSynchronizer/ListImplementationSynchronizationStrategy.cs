/*
 * Keeps a List<TItemTarget> in step with source changes, building each target item with a factory
 * that also receives the item's target index. Moved items are reused rather than rebuilt.
 */
using velneNex.Umbrella.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Utilities.CollectionSynchronizer
{
	public class ListImplementationSynchronizationStrategy<TItemSource, TItemTarget> : ICollectionSynchronizationStrategy<TItemSource>
	{
		private readonly List<TItemTarget> _target;
		private readonly Func<TItemSource, int, TItemTarget> _targetItemFactory;

		public ListImplementationSynchronizationStrategy(List<TItemTarget> target, Func<TItemSource, TItemTarget> targetItemFactory)
			: this(target, (s, i) => targetItemFactory(s))
		{
		}

		public ListImplementationSynchronizationStrategy(List<TItemTarget> target, Func<TItemSource, int, TItemTarget> targetItemFactory)
		{
			_target = target;
			_targetItemFactory = targetItemFactory;
		}

		public void Reset(IList<TItemSource> newValues)
		{
			_target.Clear();
			// Select's indexed overload passes positions 0 to n-1 to the factory.
			_target.AddRange(newValues.Select(_targetItemFactory));
		}

		public void Add(IList<TItemSource> values, int startingIndex)
		{
			// A negative index or one equal to Count appends. For example, with 3 items and 2 new
			// values, the factory gets indices 3 and 4.
			if (startingIndex < 0 || startingIndex == _target.Count)
			{
				var targetCount = _target.Count;
				_target.AddRange(values.Select((s, i) => _targetItemFactory(s, i + targetCount)));
			}
			else
			{
				_target.InsertRange(startingIndex, values.Select((s, i) => _targetItemFactory(s, i + startingIndex)));
			}
		}

		public void Remove(int startingIndex, int itemsCount)
		{
			_target.RemoveRange(startingIndex, itemsCount);
		}

		public void Replace(IList<TItemSource> newValues, int startingIndex)
		{
			_target.RemoveRange(startingIndex, newValues.Count);
			// Replaced items are removed and rebuilt through Add, so the factory sees their
			// indices again.
			Add(newValues, startingIndex);
		}

		public void Move(IList<TItemSource> values, int oldStartingIndex, int newStartingIndex)
		{
			var moved = _target.GetRange(oldStartingIndex, values.Count);
			_target.RemoveRange(oldStartingIndex, values.Count);
			// newStartingIndex applies to the list after removal: moving one item from 0 to 2 in
			// [a,b,c,d] gives [b,c,a,d].
			_target.InsertRange(newStartingIndex, moved);
		}
	}
}
