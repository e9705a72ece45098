/*
 * A list that is never changed: adding or removing an item gives a new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace velneNex.Umbrella.Collections
{
	public class ImmutableList<T> : IEnumerable<T>
	{
		/// <summary>
		/// Shared empty instance, and the only way to get a list because the constructor is
		/// private.
		/// </summary>
		public static readonly ImmutableList<T> Empty = new ImmutableList<T>(new T[0]);

		private ImmutableList(T[] data)
		{
			Data = data;
		}

		public T[] Data { get; private set; }

		public ImmutableList<T> Add(T item)
		{
			// Copies the whole array on each add, so adding n items one at a time costs O(n²) in
			// total.
			var data = new T[Data.Length + 1];
			Array.Copy(Data, data, Data.Length);
			data[Data.Length] = item;
			return new ImmutableList<T>(data);
		}

		public ImmutableList<T> RemoveAt(int index)
		{
			// With Length 3 and index 1, item 0 is copied, then item 2 goes into slot 1. An index
			// outside 0..Length-1 throws.
			var data = new T[Data.Length - 1];
			Array.Copy(Data, data, index);
			Array.Copy(Data, index + 1, data, index, data.Length - index);
			return new ImmutableList<T>(data);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)Data).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
