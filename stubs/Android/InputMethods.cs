/*
 * Stand-in for Android.Views.InputMethods, not the platform: the input method manager records the
 * window whose soft keyboard it was asked to hide. No keyboard is shown here.
 */
namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0
	}

	public class InputMethodManager : global::Java.Lang.Object
	{
		public global::Android.OS.IBinder HiddenWindow { get; private set; }

		public bool HideSoftInputFromWindow(global::Android.OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			HiddenWindow = windowToken;
			return windowToken != null;
		}
	}
}

namespace Android.OS
{
	public interface IBinder
	{
	}
}
