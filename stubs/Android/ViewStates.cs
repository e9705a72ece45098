/*
 * Stand-in for Android.Views.ViewStates, not the platform: whether a view shows.
 */
namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}
}
