/*
 * View states ordered from destroyed (-1) to fully visible (2).
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	public enum ViewState
	{
		Destroyed = -1,
		Hidden = 0,
		Covered = 1,
		Visible = 2,
	}
}
