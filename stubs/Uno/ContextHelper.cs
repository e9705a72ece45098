/*
 * Stand-in for Uno's ContextHelper, not the platform: the Android context of the application.
 */
namespace Uno.UI
{
	public static class ContextHelper
	{
		public static global::Android.Content.Context Current { get; set; } = new global::Android.Content.Context();
	}
}
