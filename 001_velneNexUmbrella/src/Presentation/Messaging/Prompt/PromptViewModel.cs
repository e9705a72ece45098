using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Services.Messaging;

namespace velneNex.Umbrella.Presentation.Messaging.Prompt
{
    /// <summary>
    /// That view model provides a standard message box with a text description, an input text to prompt (which might be empty), a text validation and an asynchronous execution box.
    /// `IsExecuting` is reporting the state of <see cref="PromptViewModel.Value"/> validation.
    /// `Error` contains the validation message in case
    /// </summary>
    public class PromptViewModel : ViewModelBase, IMessagingViewModel
    {
        /// <summary>
        /// Core types of prompts which can be used.
        /// Note that the service may handle custom type.
        /// </summary>
        public enum PromptType
        {
            /// <summary>
            /// Plain text prompt, without any specificity.
            /// </summary>
            Default = 0,

            /// <summary>
            /// Plain text prompt, (mostly) single line
            /// </summary>
            Text = 1,

            /// <summary>
            /// Password prompt, where entered value is not revealed.
            /// </summary>
            Password = 2,

            /// <summary>
            /// Email is a text prompt validated in order to accept only valid email format
            /// </summary>
            Email = 3
        }

        /// <summary>
        /// Gets or sets the prompt type.
        /// </summary>
        public PromptType Type { get; set; }

        /// <summary>
        /// Gets or sets the prompt caption (the title of the prompt message box).
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the requested entry to remind the user of the expected input.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the text for the Ok button (default is 'Ok').
        /// </summary>
        public string OkText { get; set; }

        /// <summary>
        /// Gets or sets the text for the Cancel button (default is 'Cancel').
        /// </summary>
        public string CancelText { get; set; }

        /// <summary>
        /// Gets the entered value property (non nullable string, can be an empty string but never null).
        /// </summary>
        public IDynamicProperty<string> Value { get { return this.GetProperty<string>("Value"); } }

        /// <summary>
        /// Gets the last validation error.
        /// </summary>
        public IDynamicProperty<string> Error { get { return this.GetProperty<string>("Error"); } }

        /// <summary>
        /// Gets a value reporting if an input validation is currently executing.
        /// </summary>
        public IDynamicProperty<bool> IsExecuting { get { return this.GetProperty<bool>("IsExecuting"); } }

        /// <summary>
        /// Gets or sets the controller of the prompt
        /// </summary>
        public IMessagingController Controller { get; set; }
    }
}
