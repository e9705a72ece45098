/*
 * Stand-in for the Android dialog, its window and key events, not the platform: nothing is drawn.
 * Showing a dialog attaches its window's decor view (holding the content view) to the window tree;
 * a Back key on that view cancels a cancelable dialog; cancelling raises CancelEvent, then
 * dismissing detaches the views and raises DismissEvent.
 */
using global::System;
using Android.Views;

namespace Android.App
{
	public class Dialog : global::Java.Lang.Object
	{
		private bool _cancelable = true;

		public Dialog(global::Android.Content.Context context, int themeResId)
		{
			Context = context;
			ThemeResId = themeResId;
			Window = new Window(this);
		}

		public global::Android.Content.Context Context { get; }

		public int ThemeResId { get; }

		public Window Window { get; }

		public bool IsShowing { get; private set; }

		public event EventHandler CancelEvent;

		public event EventHandler DismissEvent;

		public bool RequestWindowFeature(int featureId)
		{
			Window.Features |= 1 << featureId;
			return true;
		}

		public void SetContentView(View view, ViewGroup.LayoutParams @params)
		{
			view.LayoutParameters = @params;
			Window.DecorView.RemoveAllViews();
			Window.DecorView.AddView(view);
		}

		public void SetCancelable(bool flag) => _cancelable = flag;

		public void Show()
		{
			if (!IsShowing)
			{
				IsShowing = true;
				ViewGroup.Attach(Window.DecorView);
			}
		}

		public virtual void OnBackPressed()
		{
			if (_cancelable)
			{
				Cancel();
			}
		}

		public void Cancel()
		{
			if (IsShowing)
			{
				// In this stub the cancel and dismiss handlers run at once on the caller's thread,
				// unlike Android, which posts them as messages to the dialog's handler.
				CancelEvent?.Invoke(this, EventArgs.Empty);
			}
			Dismiss();
		}

		public void Dismiss()
		{
			if (IsShowing)
			{
				IsShowing = false;
				ViewGroup.Detach(Window.DecorView);
				DismissEvent?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}

namespace Android.Views
{
	public enum WindowFeatures
	{
		NoTitle = 1
	}

	public class Window : global::Java.Lang.Object
	{
		internal Window(global::Android.App.Dialog dialog)
		{
			DecorView = new DecorViewGroup(dialog);
		}

		internal int Features { get; set; }

		public int BackgroundDrawableResource { get; private set; }

		public ViewGroup DecorView { get; }

		/// <summary>
		/// This stub only records the id, unlike Android, which also loads that drawable as the
		/// window background.
		/// </summary>
		public void SetBackgroundDrawableResource(int resId) => BackgroundDrawableResource = resId;

		private class DecorViewGroup : ViewGroup
		{
			private readonly global::Android.App.Dialog _dialog;

			public DecorViewGroup(global::Android.App.Dialog dialog)
			{
				_dialog = dialog;
			}

			public override bool DispatchKeyEvent(KeyEvent e)
			{
				if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up)
				{
					_dialog.OnBackPressed();
					return true;
				}
				return base.DispatchKeyEvent(e);
			}
		}
	}

	public enum Keycode
	{
		Back = 4
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public class KeyEvent : global::Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Style
		{
			public const int ThemeBlack = 0x01030008;
			public const int ThemeBlackNoTitleBarFullScreen = 0x0103000a;
		}

		public static class Color
		{
			public const int Transparent = 0x0106000d;
		}
	}
}
