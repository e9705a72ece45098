using System;
using System.Threading.Tasks;
using velneNex.Umbrella.Tests.Presentation;
using velneNex.Umbrella.Utilities.Ads.Views;
using velneNex.Umbrella.Utilities.Core.Ads;
using velneNex.Umbrella.Utilities.Core.Ads.Entity;
using velneNex.Umbrella.Utilities.Tasks.Browser;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Xunit;

namespace velneNex.Umbrella.Tests.Utilities
{
	public class AdsTests
	{
		[Fact]
		public async Task AdsControl_shows_a_text_ad_and_a_tap_opens_its_url()
		{
			TestApp.Setup();
			var ads = new StandInAdsService();
			var browser = new Browser();
			var root = new Panel { Name = "PART_VisualRoot" };
			var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
			var control = TestApp.OnUIThread(() => Window.Current.Content = new AdsControl(ads, browser)
			{
				TextTemplate = new DataTemplate(() => new Border()),
				Template = new ControlTemplate(() => new Panel { Children = { root, presenter } })
			});
			// The visual root stays collapsed until an ad is served.
			Assert.Equal(Visibility.Collapsed, root.Visibility);

			var ad = new AdDefinition { Type = AdType.Text, ClickUrl = "https://ads.example/click?id=7" };
			ads.Serve(ad);
			// The presenter's children are read on the UI thread inside each poll.
			await ViewModelBuildingTests.Until(() => TestApp.OnUIThread(() => presenter.ChildCount == 1));
			Assert.Same(ad, ((Border)presenter.GetChildAt(0)).DataContext);
			Assert.Equal(Visibility.Visible, root.Visibility);

			var tap = new TappedRoutedEventArgs();
			// The lambda returns tap only because OnUIThread takes a function. Handled is checked
			// once the raise has finished.
			TestApp.OnUIThread(() => { control.RaiseTapped(tap); return tap; });
			Assert.True(tap.Handled);
			await ViewModelBuildingTests.Until(() => browser.Opened.Count == 1);
			// The opened address is the ad's ClickUrl parsed as a Uri.
			Assert.Equal(new Uri(ad.ClickUrl), Assert.Single(browser.Opened));
		}

		[Fact]
		public async Task AdContainer_shows_the_view_that_the_service_info_gives()
		{
			TestApp.Setup();
			var presenter = new ContentPresenter { Name = "PART_presenter" };
			TestApp.OnUIThread(() => Window.Current.Content = new AdContainer
			{
				ServiceInfo = new StandInAdsServiceInfo(),
				Template = new ControlTemplate(() => presenter)
			});

			await ViewModelBuildingTests.Until(() => TestApp.OnUIThread(() => presenter.ChildCount == 1));
			Assert.IsType<AdContainerInfo>(((FrameworkElement)presenter.GetChildAt(0)).DataContext);
		}
	}
}
