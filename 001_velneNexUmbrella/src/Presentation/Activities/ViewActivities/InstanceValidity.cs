namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public enum InstanceValidity
	{
		/// <summary>
		/// The instance can be used.
		/// </summary>
		Valid,

		/// <summary>
		/// The instance cannot be used, a new instance of the activity must be launched.
		/// </summary>
		InvalidActivityInstance,

		/// <summary>
		/// Same as <see cref="InvalidActivityInstance"/>.
		/// </summary>
		Invalid = InvalidActivityInstance,

		/// <summary>
		/// The whole group instance cannot be used.
		/// </summary>
		InvalidGroupInstance
	}
}
