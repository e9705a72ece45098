/*
 * A shared no-op IDisposable, for returning where a disposable is required.
 */
using System;

namespace velneNex.Umbrella
{
	public class NullDisposable : IDisposable
	{
		public static readonly IDisposable Instance = new NullDisposable();

		private NullDisposable() { }

		public void Dispose() { }
	}
}
