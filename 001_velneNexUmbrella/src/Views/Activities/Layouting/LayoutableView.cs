/*
 * Wraps a view that is taken from an IViewProvider for one layout and window when it is built and
 * given back to that provider on Dispose. SetState swaps the observable that feeds
 * GetAndObserveState, and subscribers follow the most recently set one. Handlers and other
 * resources tied to the view are gathered in one CompositeDisposable so they end with it.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	/// <summary>
	/// A view taken from an <see cref="IViewProvider"/> for an activity, given back to it on dispose.
	/// </summary>
	internal class LayoutableView : ILayoutableView, ILayoutedView
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		/// <summary>
		/// Starts with Observable.Never, so GetAndObserveState yields nothing, without completing,
		/// until SetState is first called.
		/// </summary>
		private readonly BehaviorSubject<IObservable<LayoutedState>> _state = new BehaviorSubject<IObservable<LayoutedState>>(Observable.Never<LayoutedState>());
		private readonly LayoutViewInfos _layoutInfos;
		private readonly int _windowId;
		private readonly IViewProvider _viewProvider;

		public LayoutableView(LayoutViewInfos layoutInfos, LayoutingInfos layoutingInfos, int windowId, IViewProvider viewProvider, IScheduler dispatcher, IScheduler backgroundScheduler)
		{
			_layoutInfos = layoutInfos;
			_windowId = windowId;
			_viewProvider = viewProvider;

			LayoutingInfos = layoutingInfos;
			Content = viewProvider.Get(layoutInfos, windowId);
		}

		public LayoutingInfos LayoutingInfos { get; }

		public View Content { get; }

		public IObservable<LayoutedState> GetAndObserveState() => _state.Switch();

		public void SetState(IObservable<LayoutedState> state) => _state.OnNext(state);

		/// <summary>
		/// Sets the given data context on the content each time it is loaded.
		/// </summary>
		public void EnforceDataContext(Func<object> dataContext)
		{
			if (Content is IFrameworkElement element)
			{
				RoutedEventHandler handler = (snd, e) =>
				{
					var context = dataContext();
					// A null context leaves the element's current DataContext as it is.
					if (context != null)
					{
						element.DataContext = context;
					}
				};

				element.Loaded += handler;
				// Detaching the Loaded handler on dispose keeps the element from calling back into
				// this view after it is released.
				LinkDisposable(Disposable.Create(() => element.Loaded -= handler));
			}
		}

		/// <summary>
		/// Disposes the given disposable with this view.
		/// </summary>
		public void LinkDisposable(IDisposable disposable) => _disposables.Add(disposable);

		public void Dispose()
		{
			// The linked disposables go first, so handlers are detached before the view goes back
			// to the provider.
			_disposables.Dispose();
			_state.Dispose();
			_viewProvider.Release(_layoutInfos, _windowId, Content);
		}
	}
}
