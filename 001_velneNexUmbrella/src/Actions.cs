/*
 * Shared no-op delegates and small factories for actions.
 */
using System;

namespace velneNex.Umbrella
{
	/// <summary>
	/// Helpers that return shared no-op delegates, or pass a given delegate back with its type
	/// fixed.
	/// </summary>
	public static class Actions
	{
		/// <summary>
		/// Shared no-op action that anything may call any number of times.
		/// </summary>
		public static readonly Action Null = () => { };

		/// <summary>
		/// Ignores the cancellation token and returns an already completed task.
		/// </summary>
		public static readonly ActionAsync NullAsync = ct => System.Threading.Tasks.Task.CompletedTask;

		public static Action Create(Action action)
		{
			// Returns the same delegate, so a lambda gets a delegate type, for example when
			// assigned to var.
			return action;
		}

		public static Action<T> Create<T>(Action<T> action)
		{
			return action;
		}

		public static ActionAsync CreateAsync(ActionAsync action)
		{
			return action;
		}

		public static IDisposable ToDisposable(Action action)
		{
			// Runs the action on the first Dispose only.
			return new DisposableAction(action);
		}
	}

	public static class Actions<T>
	{
		public static readonly Action<T> Null = _ => { };
	}
}
