/*
 * Stand-in for the Android context, resources and configuration, not the platform: the
 * configuration holds the screen values that the application (or a test) sets, undefined until
 * then.
 */
namespace Android.Content
{
	public class Context : global::Java.Lang.Object
	{
		public Res.Resources Resources { get; } = new Res.Resources();
	}
}

namespace Android.Content.Res
{
	[global::System.Flags]
	public enum ScreenLayout
	{
		SizeUndefined = 0,
		SizeSmall = 1,
		SizeNormal = 2,
		SizeLarge = 3,
		SizeXlarge = 4,
		SizeMask = 0x0F
	}

	public class Resources : global::Java.Lang.Object
	{
		public Configuration Configuration { get; } = new Configuration();
	}

	public class Configuration : global::Java.Lang.Object
	{
		public ScreenLayout ScreenLayout { get; set; }
	}
}
