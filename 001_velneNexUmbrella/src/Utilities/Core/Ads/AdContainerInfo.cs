/*
 * Holds a container element, an untyped configuration object and a scheduler, set once by the
 * constructor; the properties have no access modifier, so they're private.
 */
using System.Reactive.Concurrency;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Utilities.Core.Ads
{
	public class AdContainerInfo
	{
		object Configuration { set; get; }
		IScheduler Dispatcher { set; get; }
		FrameworkElement Container { set; get; }

		public AdContainerInfo(FrameworkElement container, object configuration, IScheduler dispatcher)
		{
			Container = container;
			Configuration = configuration;
			Dispatcher = dispatcher;
		}
	}
}
