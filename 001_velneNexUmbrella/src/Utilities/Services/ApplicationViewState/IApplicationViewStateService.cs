using System;

namespace velneNex.Umbrella.Utilities.Services.ApplicationViewState
{
	/// <summary>
	/// Gives the view state which matches the screen of the application.
	/// </summary>
	public interface IApplicationViewStateService
	{
		/// <summary>
		/// Observes the view state which matches the screen.
		/// </summary>
		IObservable<IViewState> ObserveCurrentViewState();

		/// <summary>
		/// Registers a view state (the last registered one wins when several match).
		/// </summary>
		void RegisterState(string name, Action<IViewStateBuilder> builder);
	}
}
