/*
 * The display state a region reports.
 */
namespace velneNex.Umbrella.Views.Activities.Layouts
{
	public enum RegionState
	{
		Primary,
		Visible,
		Hidden,
	}
}
