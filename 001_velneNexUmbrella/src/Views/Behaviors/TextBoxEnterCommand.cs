/*
 * Attached property that runs an ICommand when Enter is released in a TextBox. Setting
 * EnterCommand subscribes to the box's KeyUp through Rx on the immediate scheduler. For each Enter
 * event, box_KeyUp reads the current command, runs it if CanExecute(null) is true, marks the event
 * handled and hides the Android soft keyboard. Errors in the stream are logged at debug level.
 */
using System;
using Windows.UI.Xaml;
using System.Windows.Input;
using Windows.UI.Xaml.Controls;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella.Extensions;
using Windows.UI.Xaml.Input;
using velneNex.Umbrella.Logging;
using Uno.UI;
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Windows.System;

namespace velneNex.Umbrella.Views.Behaviors
{
	public class TextBoxEnterCommand
	{
		/// <summary>
		/// Created on first use in a thread-safe way.
		/// </summary>
		static readonly Lazy<ILog> _log = new Lazy<ILog>(() => LogManager.GetLogger("TextBoxEnterCommand"), true);

		public static ICommand GetEnterCommand(TextBox obj)
		{
			return (ICommand)obj.GetValue(EnterCommandProperty);
		}

		public static readonly DependencyProperty EnterCommandProperty =
			DependencyProperty.RegisterAttached("EnterCommand", typeof(ICommand), typeof(TextBoxEnterCommand),
			new PropertyMetadata(null, EnterCommandChanged));

		// The KeyUp subscription of the box, ended when the command changes.
		private static readonly DependencyProperty SubscriptionProperty =
			DependencyProperty.RegisterAttached("Subscription", typeof(IDisposable), typeof(TextBoxEnterCommand), new PropertyMetadata(null));

		static void EnterCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = d as TextBox;
			if (box != null)
			{
				// Scheduler.Immediate delivers each KeyUp synchronously on the raising thread, so
				// setting Handled takes effect within the same event.
				(box.GetValue(SubscriptionProperty) as IDisposable)?.Dispose();
				box.SetValue(SubscriptionProperty, Observable.FromEventPattern<KeyEventHandler, KeyRoutedEventArgs>(h => box.KeyUp += h, h => box.KeyUp -= h, Scheduler.Immediate)
					.Where(a => a.EventArgs.Key == VirtualKey.Enter && a.Sender is TextBox)
                    .Do(a =>
					{
						try
						{
							box_KeyUp(a.Sender, a.EventArgs);
						}
						catch (Exception err)
						{
							LogError(err);
						}
					})
					.Subscribe(_ => {}, LogError));
			}

			void LogError(Exception err)
			{
				var log = _log.Value;
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("{0}: TextBoxEnterCommand KeyUp EnterCommand error: {1} ; {2}", box.Name, err.Message, err.StackTrace);
				}
			}
		}

		static void box_KeyUp(object sender, KeyRoutedEventArgs e)
		{
			var box = (TextBox)sender;

			if (e.Key == VirtualKey.Enter)
			{
				if (box != null)
				{
					// Reads the command when the key is pressed, so a later value of the property
					// is used without subscribing again.
					var command = GetEnterCommand(box);

					if (command != null && command.CanExecute(null))
					{
						command.Execute(null);
						e.Handled = true;
						HideKeyboard();
					}
				}
			}
		}

		private static void HideKeyboard()
		{
            // Hides the keyboard only when the current context is an Activity; otherwise the
            // null-conditional chain does nothing.
            var c = ContextHelper.Current as Activity                ;
            (c?.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(c?.CurrentFocus?.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
		}
	}
}
