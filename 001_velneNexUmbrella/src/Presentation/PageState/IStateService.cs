using System;

namespace velneNex.Umbrella.Presentation.PageState
{
	/// <summary>
	/// Gives the state of a page as it changes.
	/// </summary>
	public interface IStateService<T>
	{
		IObservable<T> ObserveState();
	}
}
