namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public enum InstanceActivationMode
	{
		/// <summary>
		/// The instance is created to be started by a request.
		/// </summary>
		Requested,

		/// <summary>
		/// The instance is created to be displayed.
		/// </summary>
		View
	}
}
