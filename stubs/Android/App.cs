/*
 * Stand-in for Android.App of the Android bindings, not the platform: an activity is a context
 * which is told when its configuration changes; the application gives the application context.
 */
namespace Android.App
{
	public class Activity : global::Android.Content.Context
	{
		/// <summary>
		/// The view that has the focus in the activity.
		/// </summary>
		public global::Android.Views.View CurrentFocus { get; set; }

		/// <summary>
		/// Called by the platform (or a test) when the configuration of the activity changed.
		/// </summary>
		public virtual void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
		{
		}
	}

	public static class Application
	{
		public static global::Android.Content.Context Context => global::Uno.UI.ContextHelper.Current;
	}
}
