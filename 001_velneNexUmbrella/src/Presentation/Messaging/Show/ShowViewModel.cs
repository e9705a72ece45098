using System;
using System.Collections.Generic;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Services.Messaging;

namespace velneNex.Umbrella.Presentation.Messaging.Show
{
    /// <summary>
    /// Describes a command to associate with a button
    /// </summary>
	public sealed class CustomMessagingButton : MessagingButton
	{
        /// <summary>
        /// Creates a new CustomMessagingButton
        /// </summary>
        /// <param name="text">Display text of the button</param>
        /// <param name="result">DialogResult of this button</param>
        /// <param name="action">Messaging action of this button</param>
		public CustomMessagingButton(string text, MessagingButtonResult result = MessagingButtonResult.Ok, MessagingResult action = MessagingResult.Complete)
		{
			if (text == null) throw new ArgumentNullException("text");

			Text = text;
			Result = result;
			MessagingAction = action;
		}
	}
    
	/// <summary>
    /// Describes a command to use in the ShowViewModel
	/// </summary>
	/// <remarks>
    /// Bindable attribute is required by WPF since all ViewModel are validated on first binding
	/// </remarks>
	[Windows.UI.Xaml.Data.Bindable]
	public class MessagingCommand
	{
        /// <summary>
        /// Gets or sets the display text of this command
        /// </summary>
		public string Text { get; set; }
        /// <summary>
        /// Gets or sets the command to execute
        /// </summary>
		public System.Windows.Input.ICommand Command { get; set; }
        /// <summary>
        /// Gets or sets the messaging action of this command
        /// </summary>
		public MessagingResult MessagingAction { get; set; }
	}
	
    /// <summary>
    /// View model of the popup with custom (non preset) buttons
    /// </summary>
	public class ShowViewModel : ViewModelBase, IMessagingViewModel
	{
        /// <summary>
        /// Used by inherited class if the default interface is not suitable
        /// </summary>
        /// <param name="commandsFactory">Factory of the available commands</param>
		protected ShowViewModel(Func<ShowViewModel, IEnumerable<MessagingCommand>> commandsFactory)
		{
			this.DeclareProperty("Commands", () => commandsFactory(this));
		}

        /// <summary>
        /// Creates a new view model
        /// </summary>
        /// <param name="caption">Caption (title) to display</param>
        /// <param name="text">Full text of the message</param>
        /// <param name="commandsFactory">Factory of the available commands</param>
		public ShowViewModel(string caption, string text, Func<ShowViewModel, IEnumerable<MessagingCommand>> commandsFactory) : this(commandsFactory)
		{
			this.DeclareProperty("Caption", () => caption);
			this.DeclareProperty("Text", () => text);
		}

        /// <summary>
        /// Gets or sets a flag that indicates if the 'don't ask again' flag should be enabled
        /// </summary>
        public bool CanPreventAskAgain { get; set; }

        /// <summary>
        /// Gets or sets the controller of the prompt
        /// </summary>
        public IMessagingController Controller { get; set; }

        /// <summary>
        /// Gets a bindable and observable property which indicates if the 'don't ask again' flag has been enabled.
        /// </summary>
        public IDynamicProperty<bool> DontAskAgain
        {
            get { return this.GetProperty<bool>("DontAskAgain"); }
        }
	}
}
