/*
 * Manages the lifetime of one view in its container. The view is created on the first
 * BringIntoView and added through the given add action, with entrance actions. Destroy runs exit
 * actions and then removes it, and all this work runs on the dispatcher scheduler. Observers get
 * Hidden until the view exists, then the state given by the state provider, and Destroyed once
 * Destroy has removed the view. BringIntoView throws after Destroy.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Threading;
	using System.Threading.Tasks;

	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Threading;

	using View = global::Android.Views.View;

	/// <summary>
	/// A reference to a view which is added to and removed from its container by the given actions, on the dispatcher.
	/// </summary>
	public class ViewReference<TView> : IViewReference<TView>
		where TView : View
	{
		private readonly IViewId _id;
		private readonly FuncAsync<TView> _viewProvider;
		private readonly Func<TView, IObservable<ViewState>> _stateProvider;
		private readonly IScheduler _dispatcher;
		private readonly ActionAsync<TView> _add;
		private readonly FuncAsync<TView, ActionAsync> _entrance;
		private readonly FuncAsync<TView, ActionAsync> _exit;
		private readonly ActionAsync<TView> _remove;
		/// <summary>
		/// Holds null until a view is created, and GetAndObserveState maps null to Hidden.
		/// </summary>
		private readonly BehaviorSubject<TView> _views = new BehaviorSubject<TView>(null);
		private readonly BehaviorSubject<bool> _destroyed = new BehaviorSubject<bool>(false);
		private TView _view;
		private bool _isDestroyed;

		public ViewReference(
			IViewId id,
			FuncAsync<TView> viewProvider,
			Func<TView, IObservable<ViewState>> stateProvider,
			IScheduler dispatcher,
			ActionAsync<TView> add,
			FuncAsync<TView, ActionAsync> entrance,
			FuncAsync<TView, ActionAsync> exit,
			ActionAsync<TView> remove)
		{
			_id = id;
			_viewProvider = viewProvider;
			_stateProvider = stateProvider;
			_dispatcher = dispatcher;
			_add = add;
			_entrance = entrance;
			_exit = exit;
			_remove = remove;
		}

		public IObservable<ViewState> GetAndObserveState()
			=> _views
				.Select(view => view == null ? Observable.Return(ViewState.Hidden) : _stateProvider(view))
				.Switch()
				.CombineLatest(_destroyed, (state, isDestroyed) => isDestroyed ? ViewState.Destroyed : state)
				.DistinctUntilChanged();

		public async Task BringIntoView(CancellationToken ct, FuncAsync<TView, ActionAsync> onBringingIntoView = null)
		{
			if (_isDestroyed)
			{
				throw new InvalidOperationException("View reference was destroyed");
			}

			await _dispatcher.Run(async ct2 =>
			{
				// The view is created once and reused, so a later call adds the same instance
				// again.
				if (_view == null)
				{
					_view = await _viewProvider(ct2);
					_views.OnNext(_view);
				}

				// Both actions are obtained before _add but run only after it, so they start once
				// the view is in its container.
				var entrance = await _entrance.SafeInvoke(ct2, _view);
				var inner = await onBringingIntoView.SafeInvoke(ct2, _view);

				await _add(ct2, _view);

				await new[] { entrance, inner }.Trim().RunAll(ct2);
			}, ct);
		}

		public async Task Destroy(CancellationToken ct, FuncAsync<TView, ActionAsync> onRemoving = null, bool usePageTransitions = true)
		{
			// Destroying a reference whose view was never created only marks it destroyed, without
			// the dispatcher and without publishing Destroyed.
			if (_isDestroyed || _view == null)
			{
				_isDestroyed = true;
				return;
			}

			await _dispatcher.Run(async ct2 =>
			{
				var exit = usePageTransitions ? await _exit.SafeInvoke(ct2, _view) : null;
				var inner = await onRemoving.SafeInvoke(ct2, _view);
				try
				{
					await new[] { exit, inner }.Trim().RunAll(ct2);
				}
				finally
				{
					_isDestroyed = true;
					await _remove(ct2, _view);
					_destroyed.OnNext(true);
				}
			}, ct);
		}
	}
}
