/*
 * These tests check that ShowControl and PromptControl set up their template parts from their view
 * models, and that a view registered with AsyncMessagingService is shown in a dialog until it is
 * dismissed. The service's view callback captures the created control and starts waiting for its
 * Loaded event. The test then polls until the view model is filled in and closes the dialog with a
 * Back key.
 */
using System;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using velneNex.Umbrella.Presentation.Messaging;
using velneNex.Umbrella.Presentation.Messaging.Prompt;
using velneNex.Umbrella.Presentation.Messaging.Show;
using velneNex.Umbrella.Services.Messaging;
using velneNex.Umbrella.Tests.Presentation;
using velneNex.Umbrella.Views.Messaging;
using velneNex.Umbrella.Views.Messaging.Prompt;
using velneNex.Umbrella.Views.Messaging.Show;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Xunit;

namespace velneNex.Umbrella.Tests.Views
{
	public class MessagingViewsTests
	{
		private static Task<Activity> CurrentActivity(System.Threading.CancellationToken ct) => Task.FromResult(new Activity());

		private static Task Loaded(FrameworkElement element)
		{
			// Continuations run asynchronously, so code awaiting this task does not run inline
			// inside the Loaded handler. TrySetResult also tolerates Loaded being raised more than
			// once.
			var loaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			element.Loaded += (s, e) => loaded.TrySetResult(true);
			return loaded.Task;
		}

		[Fact]
		public void ShowControl_and_PromptControl_follow_their_view_models()
		{
			TestApp.Setup();
			// These names are the part names each control is expected to find in its template.
			var dontAskAgain = new ToggleButton { Name = "PART_DontAskAgainToggleButton" };
			var textBox = new TextBox { Name = "PART_TextBox" };
			var passwordBox = new PasswordBox { Name = "PART_PasswordBox" };
			TestApp.OnUIThread(() =>
			{
				new ShowControl
				{
					// CanPreventAskAgain set to false is expected to collapse the "don't ask
					// again" toggle.
					DataContext = new ShowViewModel("Caption", "Text", _ => new MessagingCommand[0]) { CanPreventAskAgain = false },
					Template = new ControlTemplate(() => dontAskAgain)
				}.ApplyTemplate();
				// An Email prompt should show the text box with the email input scope and hide the
				// password box.
				var prompt = new PromptControl
				{
					DataContext = new PromptViewModel { Type = PromptViewModel.PromptType.Email },
					Template = new ControlTemplate(() => new Panel { Children = { textBox, passwordBox } })
				};
				return prompt.ApplyTemplate();
			});

			Assert.Equal(Visibility.Collapsed, dontAskAgain.Visibility);
			Assert.Equal(Visibility.Visible, textBox.Visibility);
			Assert.Equal(InputScopeNameValue.EmailSmtpAddress, textBox.InputScope.Names[0].NameValue);
			Assert.Equal(Visibility.Collapsed, passwordBox.Visibility);
		}

		[Fact]
		public async Task Registered_view_shows_the_view_model_in_a_dialog_until_it_is_dismissed()
		{
			TestApp.Setup();
			ShowControl shown = null;
			Task loaded = null;
			// The callback runs when the service builds the view. It stores the control and starts
			// waiting for Loaded before returning a light-dismiss dialog strategy.
			var service = new AsyncMessagingService(TestApp.UIThread, view =>
				{
					shown = (ShowControl)view;
					loaded = Loaded(shown);
					return new DialogPopupStrategy(TestApp.UIThread, CurrentActivity, view, isLightDimiss: true);
				})
				.Register<ShowViewModel, ShowControl>();

			var result = service.Show(TestApp.Context, "Caption", "Text", MessagingButton.Ok).ToTask();
			// loaded is only set once the callback has run, so the test polls for it before
			// awaiting it.
			await ViewModelBuildingTests.Until(() => loaded != null);
			await loaded.WaitAsync(TimeSpan.FromSeconds(5));
			var vm = (ShowViewModel)shown.DataContext;
			// Waits until the view model has its Text; the dialog must still be open, so the
			// result is not yet complete.
			await ViewModelBuildingTests.Until(() => "Text".Equals(vm["Text"]));
			Assert.False(result.IsCompleted);

			// A Back key-up sent to the view's grandparent dismisses the light-dismiss dialog, and
			// the pending result must then be Canceled.
			TestApp.OnUIThread(() => shown.Parent.Parent.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back)));
			Assert.Equal(MessagingButtonResult.Canceled, await result.WaitAsync(TimeSpan.FromSeconds(5)));
		}
	}
}
