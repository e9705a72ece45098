using System;

namespace velneNex.Umbrella.Utilities.Core.Ads
{
	/// <summary>
	/// Gives the views that an ad container shows.
	/// </summary>
	public interface IAdsServiceInfo
	{
		/// <summary>
		/// The views to show in a container, each replacing the previous one
		/// </summary>
		IObservable<object> GetViews(AdContainerInfo info);
	}
}
