using System.Collections.Generic;

namespace velneNex.Umbrella.Utilities.CollectionSynchronizer
{
	/// <summary>
	/// Applies the changes of a source collection to a target.
	/// </summary>
	public interface ICollectionSynchronizationStrategy<TItemSource>
	{
		void Reset(IList<TItemSource> newValues);

		void Add(IList<TItemSource> values, int startingIndex);

		void Remove(int startingIndex, int itemsCount);

		void Replace(IList<TItemSource> newValues, int startingIndex);

		void Move(IList<TItemSource> values, int oldStartingIndex, int newStartingIndex);
	}
}
