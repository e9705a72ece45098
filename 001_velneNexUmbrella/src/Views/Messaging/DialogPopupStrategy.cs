/*
 * Shows a given view full-screen inside an Android Dialog over the current activity and reports
 * when that display ends. The constructor wraps the content in a DialogPopupContainer.
 * ShowAndWaitForExit wraps ShowContent in an async value using Schedulers.Default and the
 * dispatcher. ShowContent first awaits the activity, then builds and shows the dialog. It then
 * waits until the dialog is cancelled or dismissed, or the token is cancelled, and closes the
 * dialog on the way out.
 */
namespace velneNex.Umbrella.Views.Messaging
{
	using System;
	using System.Threading;
	using System.Reactive.Concurrency;
	using System.Reactive;
	using global::Umbrella.Views.Shared.Android.Messaging;
	using Android.App;
	using System.Threading.Tasks;
	using Windows.UI.Xaml;
	using Android.Views;
	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Concurrency;

	public class DialogPopupStrategy : IAsyncMessaginServiceDisplayStrategy
	{
		private readonly IScheduler _dispatcher;

		private readonly Func<CancellationToken, Task<Activity>> _currentActivity;

		private readonly bool _isLightDismiss;

		private readonly bool _hideStatusBar;

        private DialogPopupContainer _popup;

		public DialogPopupStrategy(
			IScheduler dispatcher,
			Func<CancellationToken, Task<Activity>> currentActivity, 
			View content, 
			bool isLightDimiss = false,
			bool hideStatusBar = false)
		{
            _dispatcher = dispatcher.Validation().NotNull("dispatcher");
            _currentActivity = currentActivity.Validation().NotNull("currentActivity");
			_isLightDismiss = isLightDimiss;
			_hideStatusBar = hideStatusBar;

			_popup = new DialogPopupContainer();
			_popup.Content = content;
		}

		public IAsyncValue<Unit> ShowAndWaitForExit()
		{
			return AsyncValue.FromTask(ct => ShowContent(ct), Schedulers.Default, _dispatcher);
		}

		private async Task ShowContent(CancellationToken ct)
		{
			var activity = await _currentActivity(ct);
			// With hideStatusBar the full-screen no-title theme is used, so the dialog also covers
			// the status bar.
			var dialog = new Dialog(activity, _hideStatusBar ? global::Android.Resource.Style.ThemeBlackNoTitleBarFullScreen : global::Android.Resource.Style.ThemeBlack); 
			dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
			_popup.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// A transparent window background leaves only the popup content visible.
			dialog.Window.SetBackgroundDrawableResource(global::Android.Resource.Color.Transparent);
			dialog.SetContentView(_popup, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			// The back button may close the dialog only when light dismiss was requested.
			dialog.SetCancelable(_isLightDismiss);
			dialog.Show();

			var src = new TaskCompletionSource<Unit>();
			// Cancelling the token ends the wait just as a user close would.
			ct.Register(() => src.TrySetResult(Unit.Default));
			// The token, Cancel and Dismiss may all fire, so TrySetResult lets the first one
			// finish the task and turns the rest into no-ops.
			EventHandler closeAction = (s, e) => src.TrySetResult(Unit.Default);
			dialog.CancelEvent += closeAction;
			dialog.DismissEvent += closeAction;

			try
			{
				await src.Task;
			}
			finally
			{
				// Handlers are removed before Cancel so the dialog's own close events do not call
				// back into the finished task.
				dialog.CancelEvent -= closeAction;
				dialog.DismissEvent -= closeAction;
				dialog.Cancel();
			}
		}
	}
}
