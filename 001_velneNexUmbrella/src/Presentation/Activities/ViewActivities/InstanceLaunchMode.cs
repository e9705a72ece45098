namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public enum InstanceLaunchMode
	{
		/// <summary>
		/// The instance has just been started.
		/// </summary>
		New,

		/// <summary>
		/// The instance was already running with the same parameters.
		/// </summary>
		Reuse,

		/// <summary>
		/// The instance was already running with other parameters.
		/// </summary>
		ReuseWithDifferentParameters
	}
}
