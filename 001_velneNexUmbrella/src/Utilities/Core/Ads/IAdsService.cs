using System;
using velneNex.Umbrella.Utilities.Core.Ads.Entity;

namespace velneNex.Umbrella.Utilities.Core.Ads
{
	/// <summary>
	/// An ad network: the stream of ads to show.
	/// </summary>
	public interface IAdsService
	{
		/// <summary>
		/// The ads to show, each replacing the previous one
		/// </summary>
		/// <param name="size">The size of ad asked for, null for any</param>
		IObservable<AdDefinition> GetAds(string size);
	}
}
