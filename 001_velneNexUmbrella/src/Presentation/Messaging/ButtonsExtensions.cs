using System;
using System.Linq;
using System.Reactive.Linq;
using velneNex.Umbrella.Services;
using velneNex.Umbrella.Services.Messaging;
using velneNex.Umbrella.Presentation.Messaging.Show;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.Messaging
{
    /// <summary>
    /// Describes a button to use with any messaging service
    /// </summary>
	public class MessagingButton
	{
        /// <summary>
        /// Gets a standard 'Ok' button
        /// </summary>
		public static MessagingButton Ok
		{
			get { return new MessagingButton() { Text = "OK", Result = MessagingButtonResult.Ok, MessagingAction = MessagingResult.Complete }; }
		}

        /// <summary>
        /// Gets a standard 'Cancel' button
        /// </summary>
		public static MessagingButton Cancel
		{
			get { return new MessagingButton() { Text = "Cancel", Result = MessagingButtonResult.Cancel, MessagingAction = MessagingResult.Cancel }; }
		}

		/// <summary>
		/// Constant available for the method 'Show'
		/// </summary>
		protected MessagingButton() { }

        /// <summary>
        /// Gets the display text of the button
        /// </summary>
		public string Text { get; protected set; }
        /// <summary>
        /// Gets the result of the messaging if this button is used
        /// </summary>
		public MessagingButtonResult Result { get; protected set; }
        /// <summary>
        /// Gets the action to execute to close the prompt
        /// </summary>
		public MessagingResult MessagingAction { get; protected set; }
	}

    /// <summary>
    /// Extension for IMessagingService to show a simple message with Button custom buttons
    /// </summary>
	public static class ShowExtensions
	{
        /// <summary>
        /// Shows message box with specified text and buttons
        /// </summary>
        /// <param name="service">Service to use to show this message</param>
        /// <param name="serviceLocator">Service locator to use for setting the ServiceLocator property of the constructed viewModel</param>
        /// <param name="caption">Message box caption</param>
        /// <param name="text">Message text</param>
		/// <param name="buttons">Buttons descriptors to show. Default to	<c>new[] {MessagingButton.Ok}</c> if no buttons are defined</param>
        /// <returns>The specified <see cref="MessagingButtonResult"/></returns>
		public static IAsyncValue<MessagingButtonResult> Show(this IAsyncMessagingService service, IServiceLocator serviceLocator, string caption, string text, params MessagingButton[] buttons)
		{
			if (buttons.Safe().None())
			{
				buttons = new[] { MessagingButton.Ok };
			}

			MessagingButton selectedButton = null;

			var result = service.ShowAsync(serviceLocator, () => new ShowViewModel(caption, text, vm => GetCommands(vm, r => selectedButton = r, buttons)));

			return result.Select(r => ToResult(r, selectedButton));
		}

        #region Show as TViewModel
        /// <summary>
        /// Shows a messaging prompt
        /// </summary>
        /// <typeparam name="TViewModel">The type of the viewmodel to use for the messaging</typeparam>
        /// <param name="service">The service to use to show the messaging</param>
        /// <param name="serviceLocator">A service locator which is attached to the viewModel (service locator is not dependency injected since sealed classes might be used instead of interfaces)</param>
        /// <param name="viewModelBuilder">Builder of the viewModel</param>
        /// <returns>The result of the messaging</returns>
		public static IAsyncValue<MessagingResult> ShowAsync<TViewModel>(this IAsyncMessagingService service, IServiceLocator serviceLocator, Func<TViewModel> viewModelBuilder) where TViewModel : ViewModelBase, IMessagingViewModel
		{
            var vm = viewModelBuilder();
			vm.ServiceLocator = serviceLocator;

			return service.ShowAsync(vm);
		}
		#endregion
        
        #region Show internal helpers
        private static MessagingCommand[] GetCommands(this ShowViewModel vm, Action<MessagingButton> resultSelector, params MessagingButton[] buttons)
		{
			return buttons
				.Select(
					button => new MessagingCommand
					{
						Text = button.Text,
                        Command = vm.CommandProvider().Get(button.Text, b => b.Execute(_ =>
                            {
                                resultSelector(button);

                                if (button.MessagingAction == MessagingResult.Complete)
                                {
                                    vm.Controller.Complete();
                                }
                                else
                                {
                                    vm.Controller.Cancel();
                                }
                            })
                            .Error(e => vm.Log().Error("Command failed", e))
                        ),
						MessagingAction = button.MessagingAction
					}
				)
				.ToArray();
		}
		
        private static MessagingButtonResult ToResult(MessagingResult messagingResult, MessagingButton selectedButton)
		{
            return messagingResult != MessagingResult.Cancel && selectedButton != null
                ? selectedButton.Result
                : MessagingButtonResult.Canceled;
		}
		#endregion
	}
}
