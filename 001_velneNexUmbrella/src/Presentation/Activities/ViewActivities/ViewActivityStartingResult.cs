namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public enum ViewActivityStartingResult
	{
		/// <summary>
		/// The instance has been started.
		/// </summary>
		Running,

		/// <summary>
		/// Same as <see cref="Running"/>.
		/// </summary>
		Successful = Running,

		/// <summary>
		/// Same as <see cref="Running"/>.
		/// </summary>
		Started = Running,

		/// <summary>
		/// The instance was already running with the same parameters.
		/// </summary>
		AlreadyRunning,

		/// <summary>
		/// Same as <see cref="AlreadyRunning"/>.
		/// </summary>
		AlreadyRunningWithSameParameters = AlreadyRunning,

		/// <summary>
		/// The instance was already running with other parameters.
		/// </summary>
		AlreadyRunningWithDifferentParameters,

		/// <summary>
		/// A prerequisite aborted the start.
		/// </summary>
		Aborted
	}
}
