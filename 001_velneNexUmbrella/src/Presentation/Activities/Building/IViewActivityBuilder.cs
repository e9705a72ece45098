namespace velneNex.Umbrella.Presentation.Activities.Building
{
	/// <summary>
	/// Builds a view activity (its Build gives an IViewActivity).
	/// </summary>
	public interface IViewActivityBuilder : IActivityBuilder
	{
	}
}
