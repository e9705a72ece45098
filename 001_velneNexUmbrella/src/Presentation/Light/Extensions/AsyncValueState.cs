/*
 * Immutable snapshot of an asynchronous value's data state, optional value context and error;
 * equality compares all three parts, while hashing uses only the state.
 */
using System;
namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public class AsyncValueState
	{
		public AsyncValueState(AsyncValueDataState state, ValueContext value = null, Exception error = null)
		{
			State = state;
			ValueContext = value;
			Error = error;
		}

		public AsyncValueDataState State { get; }

		public ValueContext ValueContext { get; }

		public Exception Error { get; }

		/// <summary>
		/// Hashing State alone stays consistent with Equals, because instances that compare equal
		/// always share the same State.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return State.GetHashCode();
			}
		}

		public override bool Equals(object obj)
		{
			return obj is AsyncValueState asyncValueViewState
				&& State == asyncValueViewState.State
				&& ValueContext == asyncValueViewState.ValueContext
				&& Error == asyncValueViewState.Error;
		}
	}
}
