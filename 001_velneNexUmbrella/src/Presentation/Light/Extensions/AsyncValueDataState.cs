namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	/// <summary>
	/// The states of an async value view model, in order: those from Completed on end a fetch.
	/// </summary>
	public enum AsyncValueDataState
	{
		NotInitialized,
		Initialized,
		Waiting,
		Refreshing,
		Completed,
		ValuePresent,
		Empty,
		Error
	}

	/// <summary>
	/// When the refresh triggers of an async value view model are let through.
	/// </summary>
	public enum RefreshTriggerBufferingMode
	{
		/// <summary>
		/// While the initialization gates are closed, the triggers wait.
		/// </summary>
		InitializationGate,

		/// <summary>
		/// While the view is not loaded, the last trigger waits.
		/// </summary>
		ViewLoaded
	}
}
