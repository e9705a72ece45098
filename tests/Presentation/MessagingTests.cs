/*
 * Tests AsyncMessagingService end to end. ShowAndPress shows a message with OK and Cancel,
 * captures the view the service hands to the display factory, and reads the ShowViewModel from it.
 * It then waits for the commands and caption, presses the named button and returns the service's
 * result. Display waits on Task.Delay(-1) until it is cancelled, so the result can come only from
 * the pressed button.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Android.Views;
using velneNex.Umbrella.Presentation.Messaging;
using velneNex.Umbrella.Presentation.Messaging.Show;
using velneNex.Umbrella.Services.Messaging;
using velneNex.Umbrella.Views.Messaging;
using Windows.UI.Xaml;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class MessagingTests
	{
		private class MessageView : FrameworkElement, IDataContextProvider
		{
		}

		/// <summary>
		/// The display the app hands in: here it stays open until the service closes it.
		/// </summary>
		private class Display : IAsyncMessaginServiceDisplayStrategy
		{
			public IAsyncValue<Unit> ShowAndWaitForExit()
				=> AsyncValue.FromTask(ct => Task.Delay(-1, ct), TaskPoolScheduler.Default, TaskPoolScheduler.Default);
		}

		private static async Task<MessagingButtonResult> ShowAndPress(string button)
		{
			View shown = null;
			// Only ShowViewModel is registered, mapped to MessageView.
			var service = new AsyncMessagingService(TestApp.UIThread, view => { shown = view; return new Display(); })
				.Register<ShowViewModel, MessageView>(vm => new MessageView());
			var result = service.Show(TestApp.Context, "Caption", "Text", MessagingButton.Ok, MessagingButton.Cancel).ToTask();

			await ViewModelBuildingTests.Until(() => shown != null);
			var vm = (ShowViewModel)((MessageView)shown).DataContext;
			await ViewModelBuildingTests.Until(() => vm["Commands"] is MessagingCommand[]);
			var commands = (MessagingCommand[])vm["Commands"];
			// The buttons appear in the order given to Show, with OK and Cancel as their texts.
			Assert.Equal(new[] { "OK", "Cancel" }, Array.ConvertAll(commands, c => c.Text));
			await ViewModelBuildingTests.Until(() => "Caption".Equals(vm["Caption"]));

			Array.Find(commands, c => c.Text == button).Command.Execute(null);
			return await result;
		}

		[Fact]
		public async Task Show_gives_the_result_of_the_pressed_button()
		{
			TestApp.Setup();

			Assert.Equal(MessagingButtonResult.Ok, await ShowAndPress("OK"));
			Assert.Equal(MessagingButtonResult.Canceled, await ShowAndPress("Cancel"));
		}

		[Fact]
		public async Task Show_fails_for_a_view_model_without_view()
		{
			TestApp.Setup();
			// No view model is registered with this service, so Show fails with
			// InvalidOperationException.
			var service = new AsyncMessagingService(TestApp.UIThread, view => new Display());

			await Assert.ThrowsAsync<InvalidOperationException>(() => service.Show(TestApp.Context, "Caption", "Text").ToTask());
		}
	}
}
