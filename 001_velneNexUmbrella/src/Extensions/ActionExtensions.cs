using System;

namespace velneNex.Umbrella.Extensions
{
	public static class ActionExtensions
	{
		/// <summary>
		/// Raises the event, unless it has no handler.
		/// </summary>
		public static void Raise(this EventHandler handler, object sender, EventArgs e)
		{
			handler?.Invoke(sender, e);
		}

		/// <summary>
		/// Gives a disposable that runs the action on its first Dispose.
		/// </summary>
		public static IDisposable ToDisposable(this Action action)
		{
			return new DisposableAction(action);
		}
	}
}
