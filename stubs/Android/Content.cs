/*
 * Stand-in for the Android context, resources and configuration, not the platform: the
 * configuration holds the screen values that the application (or a test) sets, undefined until
 * then; a context hands out its window manager service.
 */
namespace Android.Content
{
	public class Context : global::Java.Lang.Object
	{
		public const string WindowService = "window";

		public const string InputMethodService = "input_method";

		private readonly global::System.Collections.Generic.Dictionary<string, global::Java.Lang.Object> _services = new global::System.Collections.Generic.Dictionary<string, global::Java.Lang.Object>();

		public Res.Resources Resources { get; } = new Res.Resources();

		/// <summary>
		/// The service of that name for this context (one per context), null for a service this stand-in does not have.
		/// </summary>
		public global::Java.Lang.Object GetSystemService(string name)
		{
			lock (_services)
			{
				if (!_services.TryGetValue(name, out var service) && name == WindowService)
				{
					_services[name] = service = new global::Android.Views.WindowManager();
				}
				return service;
			}
		}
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

		public int ScreenWidthDp { get; set; }

		public int ScreenHeightDp { get; set; }

		public Orientation Orientation => ScreenWidthDp > ScreenHeightDp ? Orientation.Landscape : Orientation.Portrait;
	}

	public enum Orientation
	{
		Undefined,
		Portrait,
		Landscape
	}
}
