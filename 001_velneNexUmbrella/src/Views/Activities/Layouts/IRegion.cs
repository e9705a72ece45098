/*
 * A named region that owns a view presenter and streams its RegionState.
 */
using velneNex.Umbrella.Views.Services.ViewPresenters;

namespace velneNex.Umbrella.Views.Activities.Layouts
{
	using System;
	using Windows.UI.Xaml;

	public interface IRegion
	{
		string Name { get; }

		IViewPresenter Presenter { get; }

		IObservable<RegionState> GetAndObserveState();
	}
}
