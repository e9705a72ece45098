/*
 * Template control for a text prompt that shows either a plain text box or a password box
 * depending on the bound PromptViewModel's Type. Update runs both on Loaded and after the template
 * is applied, because both the view model and the template parts must exist before it can act.
 */
namespace velneNex.Umbrella.Views.Messaging.Prompt
{
	using System;
	using Windows.UI.Xaml.Controls;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Input;
	using Windows.UI.Xaml.Media;

	public class PromptControl : Control
	{
		private TextBox _textBox;

		private PasswordBox _passwordBox;

		public PromptControl()
		{
			Loaded += (snd, e) => Update();
		}

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_textBox = this.GetTemplateChild("PART_TextBox") as TextBox;
			_passwordBox = this.GetTemplateChild("PART_PasswordBox") as PasswordBox;

			Update();
		}

		private Presentation.Messaging.Prompt.PromptViewModel ViewModel
		{
			get
			{
				return DataContext as Presentation.Messaging.Prompt.PromptViewModel;
			}
		}

		private void Update()
		{
			var vm = ViewModel;
			// Returns early until the DataContext is a PromptViewModel and both template parts
			// were found, so whichever of Loaded and OnApplyTemplate runs last does the work.
			if (vm == null || _textBox == null || _passwordBox == null)
			{
				return;
			}

			if (vm.Type == Presentation.Messaging.Prompt.PromptViewModel.PromptType.Password)
			{
				_textBox.Visibility = Visibility.Collapsed;
				_passwordBox.Visibility = Visibility.Visible;
			}
			else
			{
				_textBox.Visibility = Visibility.Visible;
				_passwordBox.Visibility = Visibility.Collapsed;
				// Non-password prompts get a keyboard hint: Email maps to EmailSmtpAddress and
				// every other type maps to Default.
				_textBox.InputScope = new InputScope { Names = { new InputScopeName(GetScope(vm.Type)) } };
			}
		}

		private InputScopeNameValue GetScope(Presentation.Messaging.Prompt.PromptViewModel.PromptType type)
		{
			switch (type)
			{
				case Presentation.Messaging.Prompt.PromptViewModel.PromptType.Email:
					return InputScopeNameValue.EmailSmtpAddress;
				default:
					return InputScopeNameValue.Default;
			}
		}
	}
}
