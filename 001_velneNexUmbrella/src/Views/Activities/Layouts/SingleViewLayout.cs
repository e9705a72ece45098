/*
 * Shows views in a single IViewPresenter by treating the presenter as one region managed by a
 * RegionHandler. MakeVisible and Clear both become Update calls. Clear passes no main or
 * additional views, so every current handler is removed and destroyed.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Views.Services.ViewPresenters;

using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Views.Activities.Layouting;

namespace velneNex.Umbrella.Views.Activities.Layouts
{
	/// <summary>
	/// A simple layout which present a single view in the content of a <see cref="IViewPresenter"/>.
	/// </summary>
	public class SingleViewLayout : ILayout
	{
		private readonly RegionHandler _regionHandler;

		public string Name { get; }

		public SingleViewLayout(IViewPresenter presenter, string name = null)
		{
			// Without a name, an anonymous one is generated.
			Name = name ?? Layout.GenerateAnonymousName();
			// The presenter is wrapped as a region named Region_0. The presenter's name and this
			// layout's name form the handler's LayoutingInfos.
			_regionHandler = new RegionHandler(presenter.Name, Name, new ViewPresenterToRegionAdapter(presenter, "Region_0"));
		}

		public async Task MakeVisible(CancellationToken ct, ILayoutable mainView, params ILayoutable[] additionalViews)
		{
			await _regionHandler.Update(ct, mainView, additionalViews);
		}

		public async Task Clear(CancellationToken ct, bool usePageTransitions = true)
		{
			// With no views requested, all handlers are removed, and no view is activated because
			// the resulting set is empty.
			await _regionHandler.Update(ct, null, null, usePageTransitions);
		}

		public IObservable<Layouted[]> GetAndObserveLayouted()
		{
			// Each emitted collection is copied into an array.
			return _regionHandler.GetAndObserveLayouted().Select(layouted => layouted.ToArray());
		}
		
	}

	internal class ViewPresenterToRegionAdapter : IRegion
	{
		public ViewPresenterToRegionAdapter(IViewPresenter presenter, string name)
		{
			Presenter = presenter;
			Name = name;
		}

		public string Name { get; }

		public IViewPresenter Presenter { get; }

		/// <summary>
		/// Emits Primary once on Schedulers.Default and completes, so this region is never treated
		/// as hidden.
		/// </summary>
		public IObservable<RegionState> GetAndObserveState() => Observable.Return(RegionState.Primary, Schedulers.Default);
	}
}
