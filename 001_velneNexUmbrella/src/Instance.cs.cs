/*
 * Wraps a factory: every read of Value invokes Provider afresh and caches nothing.
 */
using System;

namespace velneNex.Umbrella
{
	public class Instance<T> : I<T>
	{
		public Instance(Func<T> provider)
		{
			Provider = provider;
		}

		public Func<T> Provider { get; private set; }

		public T Value
		{
			get { return Provider(); }
		}
	}
}
