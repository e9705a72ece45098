/*
 * Adapts a XAML panel into a view presenter that stacks views as panel children, with the last
 * child on top. Created view references are wired to Add and Remove, which change the children and
 * push a copy of them through a subject. Each view's state is computed from every copy, starting
 * with the current children read on the dispatcher. The panel is fetched lazily on first use.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Threading.Tasks;
	using System.Threading;
	using System.Threading.Tasks;

	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Observables;
	using velneNex.Umbrella.Threading;

	using Windows.Foundation.Collections;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;

	using Uno.UI;

	public class PanelViewPresenterAdapter : IViewPresenter
	{
		/// <summary>
		/// Emits a copy of the children after each change made by Add or Remove.
		/// </summary>
		private readonly Subject<Android.Views.View[]> _childrenChanged = new Subject<Android.Views.View[]>();
		private readonly IScheduler _dispatcher;
		private readonly Lazy<Panel> _panel;

		public PanelViewPresenterAdapter(string name, Func<Panel> panelProvider, IScheduler dispatcher)
		{
			Name = name;
			_dispatcher = dispatcher;
			_panel = new Lazy<Panel>(panelProvider);
		}

		/// <summary>
		/// With no name given, uses the panel's own name or a generated anonymous one; with no
		/// dispatcher, uses the panel's dispatcher scheduler.
		/// </summary>
		public PanelViewPresenterAdapter(Panel panel, string name = null, IScheduler dispatcher = null)
			: this(name ?? (panel.Name.HasValue() ? panel.Name : ViewPresenter.GetAnonymousName()), () => panel, dispatcher ?? panel.GetDispatcherScheduler())
		{
		}

		#region IViewPresenter Members

		public string Name { get; set; }

		public async Task<IViewReference<TView>> Create<TView>(CancellationToken ct, IViewId id, FuncAsync<TView> viewProvider)
			where TView : Android.Views.View
		{
			
			return new ViewReference<TView>(id, viewProvider, GetAndObserveState, _dispatcher, Add, null, null, Remove);
		}

		#endregion

		/// <summary>
		/// Brings the view to the top: it is appended if absent, moved to the last index if it sits
		/// below others, and left alone if already last. Example: for children [A,B,C], A at 0 is
		/// moved to 2, giving [B,C,A].
		/// </summary>
		private async Task Add<TView>(CancellationToken ct, TView view)
			where TView : Android.Views.View
		{
			var currentIndex = _panel.Value.Children.IndexOf(view);
			var lastIndex = _panel.Value.Children.Count - 1;

			if (currentIndex < 0)
			{
				_panel.Value.Children.Add(view);
				_childrenChanged.OnNext(_panel.Value.Children.Cast<Android.Views.View>().ToArray());
			}
			else if (currentIndex == lastIndex)
			{
				this.Log().Info("View is already on top.");
			}
			else
			{
				_panel.Value.Children.Move((uint) currentIndex, (uint) lastIndex);
				_childrenChanged.OnNext(_panel.Value.Children.Cast<Android.Views.View>().ToArray());
			}
		}

		private async Task Remove<TView>(CancellationToken ct, TView view)
			where TView : Android.Views.View
		{
			// Emits only when the view was actually a child.
			if (_panel.Value.Children.Remove(view))
			{
				_childrenChanged.OnNext(_panel.Value.Children.Cast<Android.Views.View>().ToArray());
			}
		}

		private IObservable<ViewState> GetAndObserveState<TView>(TView view)
			where TView : Android.Views.View
		{
			return _childrenChanged
				.StartWith(() => _panel.Value.Children.Cast<Android.Views.View>().ToArray(), _dispatcher)
				.Select(children => GetState(children, view));
		}

		/// <summary>
		/// A view that is not a child is Hidden, the last child is Visible, and any lower child is
		/// Covered.
		/// </summary>
		private ViewState GetState(Android.Views.View[] children, Android.Views.View view)
		{
			var index = children.IndexOf(view);
			if (index < 0)
			{
				return ViewState.Hidden;
			}
			else if (index == children.Length - 1)
			{
				return ViewState.Visible;
			}
			else
			{
				return ViewState.Covered;
			}
		}
	}
}
