using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Comparison
{
	public static class FuncComparer<T>
	{
		/// <summary>
		/// Orders by the selected key, with its default comparer.
		/// </summary>
		public static IComparer<T> Create<TKey>(Func<T, TKey> keySelector)
		{
			return Comparer<T>.Create((x, y) => Comparer<TKey>.Default.Compare(keySelector(x), keySelector(y)));
		}
	}
}
