/*
 * Shared delegates and small factories for functions.
 */
using System;
using System.Threading;

namespace velneNex.Umbrella
{
	public static class Funcs
	{
		public static Func<T, TResult> Create<T, TResult>(Func<T, TResult> func)
		{
			return func;
		}

		/// <summary>
		/// Calls the function on the first invocation only, then returns its result.
		/// </summary>
		public static Func<T> CreateMemoized<T>(Func<T> func)
		{
			var gate = new object();
			var hasValue = false;
			var value = default(T);

			return () =>
			{
				lock (gate)
				{
					if (!hasValue)
					{
						value = func();
						hasValue = true;
					}
					return value;
				}
			};
		}

		/// <summary>
		/// Replaces the value of a field with the result of the update, retrying while another thread changed it meanwhile.
		/// </summary>
		/// <returns>The new value.</returns>
		public static T TransactionalUpdate<T>(ref T field, Func<T, T> update)
			where T : class
		{
			while (true)
			{
				var original = field;
				var updated = update(original);
				if (Interlocked.CompareExchange(ref field, updated, original) == original)
				{
					return updated;
				}
			}
		}

		/// <summary>
		/// Same as the other form, where the update also gives the result to return.
		/// </summary>
		public static TResult TransactionalUpdate<T, TResult>(ref T field, Func<T, Tuple<T, TResult>> update)
			where T : class
		{
			while (true)
			{
				var original = field;
				var updated = update(original);
				if (Interlocked.CompareExchange(ref field, updated.Item1, original) == original)
				{
					return updated.Item2;
				}
			}
		}
	}

	public static class Funcs<T>
	{
		public static readonly Func<T> Default = () => default(T);
	}

	public static class Funcs<T, U>
	{
		public static readonly Func<T, U> Convert = value => (U)(object)value;
	}
}
