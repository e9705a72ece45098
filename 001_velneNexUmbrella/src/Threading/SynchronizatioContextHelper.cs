/*
 * Sets the current thread's synchronization context and returns a disposable that restores the
 * previous one. The context is per thread, so dispose it on the same thread.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;

namespace velneNex.Umbrella.Threading
{
	public static class SynchronizatioContextHelper
	{
		public static IDisposable ScopedSet(SynchronizationContext context)
		{
			var current = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(context);

			return Disposable.Create(() => SynchronizationContext.SetSynchronizationContext(current));
		}
	}
}
