namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A view of an activity instance which has been layouted.
	/// </summary>
	public interface ILayoutedView
	{
	}
}
