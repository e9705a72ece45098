namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public enum ActivityMultiplicity
	{
		/// <summary>
		/// A single instance of the activity runs in a group.
		/// </summary>
		Single
	}
}
