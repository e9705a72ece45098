/*
 * Tracks which registered view state matches the current screen size in dp and replays it to
 * subscribers on the dispatcher scheduler. Each resumed BaseActivity is followed through its
 * configuration changes until that same activity pauses. The width and height of each
 * configuration are matched against the registered states, newest registration first. Each
 * registration subscribes to the size stream again, and every subscription is held in one
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content.Res;
using Android.Runtime;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Utilities.Services.ApplicationViewState;
using Umbrella.Services.Android.Navigation;
using Android.App;
using Uno.UI;
using Android.Views;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Views.Services.ApplicationViewState
{
	public class ApplicationViewStateService : IApplicationViewStateService, IDisposable
	{
		private readonly IScheduler _dispatcherScheduler;
		private readonly CompositeDisposable _disposable = new CompositeDisposable(6);
		/// <summary>
		/// Newest first, and the first match wins: if "Narrow" then "Wide" are registered and both
		/// match 400x700, "Wide" is chosen.
		/// </summary>
		private readonly List<ViewState> _viewStates = new List<ViewState>();
		private Subject<Unit> _viewStatesChanged;
		/// <summary>
		/// Keeps the latest state and replays it to late subscribers on the dispatcher.
		/// </summary>
		private ReplayOneSubject<IViewState> _currentViewState;

		public ApplicationViewStateService(IActivityTracker tracker, IScheduler dispatcher)
		{
			dispatcher.Validation().NotNull("dispatcher");
			tracker.Validation().NotNull("tracker");

			_dispatcherScheduler = dispatcher;

			_viewStatesChanged = new Subject<Unit>().DisposeWith(_disposable);
			_currentViewState = new ReplayOneSubject<IViewState>(_dispatcherScheduler, ReplayOneSubjectMode.Default).DisposeWith(_disposable);

			var paused = tracker
				.ObservePause()
				.Publish()
				.RefCount();

			var sizeChanged = tracker
				.ObserveResume()
				.DoIf(this.Log().IsDebugEnabled, a =>
				{
					if (!(a is BaseActivity))
					{
						this.Log().WarnFormat("The resumed activity is not of type BaseActivity, ignoring for ViewState changes.");
					}
				})
				.SelectManyDisposePrevious(a =>
				{
					// Returning an empty sequence still disposes the previous activity's
					// configuration stream, so only the most recently resumed BaseActivity is
					// followed.
					var baseActivity = a as BaseActivity;

					if (baseActivity == null)
					{
						return Observable.Empty<Configuration>();
					}

					// Ends only when this same activity pauses, not when any other activity
					// pauses.
					return baseActivity
						.ObserveConfigurationChanged()
						.TakeUntil(paused.Where(pausedActivity => pausedActivity == baseActivity))
						// Include last know state by default.
						// This is required in the case where when the page is pushed, the 'resumed' event has already been received.
						.StartWith(Scheduler.Immediate, baseActivity.Resources.Configuration);
				})
				.DoIf(this.Log().IsDebugEnabled, state => this.Log().Debug("Configuration changed: " + state.Orientation));

			var wm = Application.Context.GetSystemService(global::Android.Content.Context.WindowService);
			var wmC = wm.JavaCast<IWindowManager>();
			// Taken from the application context so a state can be chosen before any activity
			// resumes.
			var initialSize = new Size(Application.Context.Resources.Configuration.ScreenWidthDp, Application.Context.Resources.Configuration.ScreenHeightDp);

			if (this.Log().IsDebugEnabled)
			{
				this.Log().DebugFormat("Using initial screen size of {0}", initialSize);
			}

			// The returned handle is also kept, so disposing before the dispatcher runs this
			// cancels the setup.
			dispatcher.Schedule(() =>
			{
				// First get current bounds, and observe for changes

				_viewStatesChanged
					.StartWithUnit(Scheduler.Immediate)
					.SelectMany(_ => sizeChanged
						.Select(c => new Size(c.ScreenWidthDp, c.ScreenHeightDp))
					)
					.Select(size => GetActiveViewState(size))
					.StartWith(() => GetInitialViewState(initialSize), dispatcher)
					.Trim()
					.DoIf(
						this.Log().IsDebugEnabled,
						state => this.Log().Debug("AppViewState Changed: " + state.Name)
					)
					.Subscribe(_currentViewState)
					.DisposeWith(_disposable);
			}).DisposeWith(_disposable);
		}

		/// <summary>
		/// Throwing here guarantees that the first value subscribers receive is a real state.
		/// </summary>
		private ViewState GetInitialViewState(Size size)
		{
			var state = GetActiveViewState(size);
			if (state == null)
			{
				throw new InvalidOperationException("ViewState registrations must produce a valid initial state.");
			}

			return state;
		}

		/// <summary>
		/// Returns null when states exist but none match the size. Throws when the list is empty,
		/// so at least one state must be registered before the dispatcher runs the initial
		/// evaluation.
		/// </summary>
		private ViewState GetActiveViewState(Size size)
		{
			if (_viewStates.None())
			{
				throw new InvalidOperationException("List of regsitered View States for ApplicationViewStateService cannot be empty.");
			}

			return _viewStates.FirstOrDefault(viewState => viewState.EvaluateConditions(size));
		}

		public IObservable<IViewState> ObserveCurrentViewState()
			=> _currentViewState.DistinctUntilChanged();

		public void RegisterState(string name, Action<IViewStateBuilder> builder)
		{
			var state = new ViewState
			{
				Name = name
			};

			// Conditions are applied before the insert, so a partly built state is never matched.
			builder(state);

			// Most recently registered first
			_viewStates.Insert(0, state);

			_viewStatesChanged.OnNext();
		}

		#region Disposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposables are released whether or not disposing is true, including when called
		/// from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_disposable.Dispose();
		}

		~ApplicationViewStateService()
		{
			Dispose(false);
		}
		#endregion
	}
}
