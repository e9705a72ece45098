namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
	/// <summary>
	/// A prerequisite which is a condition that must stay satisfied while the activity runs.
	/// </summary>
	public interface IActivityConditionPrerequisite : IActivityPrerequisite
	{
	}
}
