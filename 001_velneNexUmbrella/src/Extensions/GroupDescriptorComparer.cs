/*
 * Orders keys by their position in a preset list. Keys absent from the list sort after all listed
 * ones and count as equal to each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace velneNex.Umbrella.Extensions
{
	public class GroupDescriptorComparer<TKey> : IComparer<TKey>
	{
		private readonly List<TKey> _keys;
		public GroupDescriptorComparer(IEnumerable<TKey> descriptors)
		{
			this._keys = descriptors.ToList<TKey>();
		}
		public int Compare(TKey x, TKey y)
		{
			bool xMissing = !this._keys.Contains(x);
			bool yMissing = !this._keys.Contains(y);
			if (xMissing && yMissing)
			{
				return 0;
			}
			if (xMissing)
			{
				return 1;
			}
			if (yMissing)
			{
				return -1;
			}
			// With keys A, B, C: Compare(C, A) gives 2 - 0 = 2, so C sorts after A. A repeated key
			// uses its first position.
			return this._keys.IndexOf(x) - this._keys.IndexOf(y);
		}
	}
}
