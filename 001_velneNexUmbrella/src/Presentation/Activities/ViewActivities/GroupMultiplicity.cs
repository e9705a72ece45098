namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public enum GroupMultiplicity
	{
		/// <summary>
		/// A single instance of the group runs.
		/// </summary>
		Single
	}
}
