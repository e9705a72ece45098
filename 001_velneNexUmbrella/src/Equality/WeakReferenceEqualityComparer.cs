/*
 * Compares weak references by their targets rather than by the references themselves.
 */
namespace velneNex.Umbrella.Equality
{
	using System.Collections.Generic;
	using velneNex.Umbrella.Extensions;

	public class WeakReferenceEqualityComparer<T> : IEqualityComparer<System.WeakReference<T>> where T : class
	{
		public bool Equals(System.WeakReference<T> w1, T t2)
		{
			T t1;
			return (!w1.TryGetTarget(out t1) && t1 != null) || t1.SafeEquals(t2);
		}

		public bool Equals(System.WeakReference<T> w1, System.WeakReference<T> w2)
		{
			T t1 = null;
			T t2 = null;

			var targetIsAlive1 = w1.TryGetTarget(out t1);
			var targetIsAlive2 = w2.TryGetTarget(out t2);

			// Two references with collected targets compare by SafeEquals on two nulls; one alive
			// and one dead are never equal.
			return ((targetIsAlive1 && targetIsAlive2) || (!targetIsAlive1 && !targetIsAlive2)) && t1.SafeEquals(t2);
		}

		public int GetHashCode(System.WeakReference<T> w)
		{
			T target;
			// Every dead reference hashes to -1.
			return w.TryGetTarget(out target) ? target.GetHashCode() : -1;
		}
	}
}
