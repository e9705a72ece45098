/*
 * Stand-in for an ad network, not a real one: no ad is fetched. The ads service streams the ads it
 * is given (the last one to a new subscriber); the service info gives, for each container, one view
 * made for that container (its data context is the container's info). It implements the library's
 * contracts, so the tests compile it (stubs/Stubs.csproj leaves this folder out).
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Utilities.Core.Ads.Entity;
using Windows.UI.Xaml.Controls;

namespace velneNex.Umbrella.Utilities.Core.Ads
{
	public class StandInAdsService : IAdsService
	{
		private readonly ReplaySubject<AdDefinition> _ads = new ReplaySubject<AdDefinition>(1);

		/// <summary>
		/// Gives an ad to the network, which streams it to the ad views.
		/// </summary>
		public void Serve(AdDefinition ad) => _ads.OnNext(ad);

		public IObservable<AdDefinition> GetAds(string size) => _ads;
	}

	public class StandInAdsServiceInfo : IAdsServiceInfo
	{
		public IObservable<object> GetViews(AdContainerInfo info) => Observable.Return<object>(new Border { DataContext = info });
	}
}
