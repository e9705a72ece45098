namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// The repository of the available view activities.
	/// </summary>
	public interface IViewActivityRegistry
	{
		/// <summary>
		/// Gets the activity of the given name (throws if it is unknown).
		/// </summary>
		ViewActivityInfos GetActivity(string name);

		/// <summary>
		/// Finds the activity of the given name (null if it is unknown).
		/// </summary>
		ViewActivityInfos FindActivity(string name);

		/// <summary>
		/// Gets the home activity.
		/// </summary>
		ViewActivityInfos GetHomeActivity();
	}
}
