using System;

namespace velneNex.Umbrella.Extensions
{
	public static class ActionExtensions
	{
		/// <summary>
		/// Gives a disposable that runs the action on its first Dispose.
		/// </summary>
		public static IDisposable ToDisposable(this Action action)
		{
			return new DisposableAction(action);
		}
	}
}
