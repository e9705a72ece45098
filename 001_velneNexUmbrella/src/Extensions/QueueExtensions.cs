/*
 * Removes every queued item that matches a predicate, keeps the rest in their order, and reports
 * whether anything was removed.
 */
using System;
using System.Collections.Generic;
namespace velneNex.Umbrella.Extensions
{
	public static class QueueExtensions
	{
		public static bool Remove<T>(this Queue<T> queue, Func<T, bool> predicate)
		{
			bool result = false;
			T[] array = queue.ToArray();
			queue.Clear();
			for (int i = 0; i < array.Length; i++)
			{
				T item = array[i];
				// Example: the queue 1, 2, 3, 2 with x == 2 leaves 1, 3 and returns true.
				if (predicate.Invoke(item))
				{
					result = true;
				}
				else
				{
					queue.Enqueue(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Dequeues the first item, or gives the default value when the queue is empty.
		/// </summary>
		public static T DequeueOrDefault<T>(this Queue<T> queue)
		{
			return queue.Count > 0 ? queue.Dequeue() : default(T);
		}
	}
}
