using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Views.Activities.Layouting;
using velneNex.Umbrella.Views.Services.ViewPresenters;

namespace velneNex.Umbrella.Views.Activities.Layouts
{
	/// <summary>
	/// Handles a Layoutable within a region
	/// </summary>
	internal class LayoutableHandler : IDisposable
	{
		private readonly RegionHandler _region;
		private readonly SerialDisposable _obfuscation = new SerialDisposable();
		private readonly SingleAssignmentDisposable _layoutedObservableRegistration = new SingleAssignmentDisposable();
		private readonly ReplayOneSubject<bool> _destroying = new ReplayOneSubject<bool>(Scheduler.Immediate, false);
		private IViewReference<Android.Views.View> _viewReference;
		private ILayoutableView _view;
		private bool _isDestroyed;

		public ILayoutable Layoutable { get; }

		public LayoutableHandler(RegionHandler region, ILayoutable layoutable)
		{
			_region = region;
			Layoutable = layoutable;
		}

		public bool IsRealized
		{
			get { return _view != null; }
		}
		
		public async Task BringIntoView(CancellationToken ct)
		{
			if (_viewReference == null)
			{
				// Step 1: On the dispatcher, get the view reference from the presenter
				_viewReference = await _region.Region.Presenter.Create(ct, Layoutable.ViewId, CreateView);
			}

			// Step 2: Notify the view that becoming visible (on the dispatcher)
			await _viewReference.BringIntoView(ct, null);
		}

		public async Task Destroy(CancellationToken ct, bool usePageTransitions = true)
		{
			if (_isDestroyed || _viewReference == null)
			{
				return;
			}

			_destroying.OnNext(true);

			// Destroy on the dispatcher
			await _viewReference.Destroy(ct, null, usePageTransitions);

			// Ensure that no further layouted event will go to region.Layouted
			_layoutedObservableRegistration.Dispose();
		}

		private async Task<Android.Views.View> CreateView(CancellationToken ct)
		{
			// Create (the initial content of) the view by calling the Layoutable.
			// This will occurs on the dispatcher. Since most of the implementation we encounter are using async, this will
			// not lock the dispatcher till the end of the layoutable intialization but will pretty much returns immediately.
			this._view = await Layoutable.CreateView(ct, _region.Infos);

			// Setup the observable for 'LayoutedState'
			// This obervable will track the state of both the region and this layoutable view.
			// It will trigger the 'Layouted' event on the region as soon as the LayoutedState changed.
			var state = BuildStateObservable();

			// (optimization) Small subject that will provide us the LayoutedState that currently apply.
			var stateProvider = state.TakeWhile(s => s != null).Select(s => s.Value);
			_view.SetState(stateProvider);

			//(optimization) Prepare the layout event that will be raise on changes (till the layoutable is destroyed).
			var layouted = stateProvider.Select(s => new Views.Activities.Layouting.Layouted(Layoutable, _view.Content, s, _region.Name));

			// Now setup the layouted event, each time the state changed.
			_layoutedObservableRegistration.Disposable = _region.RegisterLayoutedObservable(layouted);

			return _view.Content;
		}
		
		private IObservable<LayoutedState?> BuildStateObservable()
		{
			return _region.Region.GetAndObserveState() // state of the region
				.CombineLatest(
					_region.GetAndObserveViewState(), // states of all views present in the regions
					_viewReference.GetAndObserveState().SkipWhile(state => state == ViewState.Hidden), // state of this view
					Layoutable.GetAndObserveState().DistinctUntilChanged().Do(Obfuscate),
					_destroying, // indicates that the Layoutable is marked for destroy
					ToLayoutedState) 

				.DistinctUntilChanged() 

				// It will keep a copy of the latest subscription, so multiple subscription won't generate multiple previous calculations.
				.ReplayOneRefCount(Scheduler.Immediate);
		}

		private LayoutedState? ToLayoutedState(RegionState regionState, ICollection<ViewState> regionViewStates, ViewState viewStateOfTheLayoutableView, LayoutableState layoutableState, bool destroying)
		{
			LayoutedState state = LayoutedState.None;

			var currentState = regionViewStates.Concat(viewStateOfTheLayoutableView).Min();
			if (currentState == ViewState.Destroyed)
			{
				// If this layoutable has been destroyed (not by Destroy, which removes it from the region itself), it is removed from the region
				if (viewStateOfTheLayoutableView == ViewState.Destroyed && !destroying)
				{
					_isDestroyed = true;
					_region.Remove(this);
				}

				// destroyed won't result in any state
				return null;
			}

			if (currentState != ViewState.Hidden // The view itself is visible
				&& regionState != RegionState.Hidden) // The region is not in backgound (and so no visible by defintion)
			{
				state |= LayoutedState.Visible;

				if (destroying || currentState == ViewState.Covered)
					// The view or the region is marked as destroyed (or background)
					state |= LayoutedState.Locked;
			}

			if (regionState == RegionState.Primary
				&& _region.IsTop(this))
			{
				state |= LayoutedState.Primary;
			}

			if (layoutableState.HasFlag(LayoutableState.Default) == false)
			{
				state |= LayoutedState.Obfuscated;
			}

			return state;
		}

		private void Obfuscate(LayoutableState state)
		{
			if (_viewReference is IObfuscableViewReference<Android.Views.View> vr)
			{
				_obfuscation.Disposable = state.HasFlag(LayoutableState.Default)
					? null 
					: vr.Obfuscate();
			}
		}

		public void Dispose()
		{
			_layoutedObservableRegistration.Dispose();
			_destroying.Dispose();
			_view?.Dispose();
		}
	}
}
