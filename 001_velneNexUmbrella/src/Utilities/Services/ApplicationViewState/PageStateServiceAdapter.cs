/*
 * Adapts the application view-state stream to IStateService<T> by converting every emitted view
 * state to T with the Conversion extension. Each subscription to ObserveState subscribes to the
 * underlying view-state observable.
 */
using System;
using System.Reactive.Linq;
using velneNex.Umbrella.Presentation.PageState;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Utilities.Services.ApplicationViewState
{
	public class PageStateServiceAdapter<T> : IStateService<T>
	{
		private readonly IApplicationViewStateService _applicationViewStateService;

		public PageStateServiceAdapter(IApplicationViewStateService applicationViewStateService)
		{
			_applicationViewStateService = applicationViewStateService;
		}

		public System.IObservable<T> ObserveState()
		{
			return _applicationViewStateService
				.ObserveCurrentViewState()
				.Select(state => state.Conversion().To<T>());
		}
	}
}
