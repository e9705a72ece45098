/*
 * Runs an action once, on the first Dispose.
 */
using System;
using System.Threading;

namespace velneNex.Umbrella
{
	public class DisposableAction : IDisposable
	{
		private Action _action;

		public DisposableAction(Action action)
		{
			_action = action;
		}

		public void Dispose()
		{
			var action = Interlocked.Exchange(ref _action, null);
			if (action != null)
			{
				action();
			}
		}
	}
}
