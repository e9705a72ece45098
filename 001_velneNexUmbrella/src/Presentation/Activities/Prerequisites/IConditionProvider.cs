namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
	/// <summary>
	/// Provides the conditions an activity builder can add.
	/// </summary>
	public interface IConditionProvider
	{
	}
}
