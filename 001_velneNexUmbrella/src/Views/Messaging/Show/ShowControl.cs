/*
 * Template control for a message whose "don't ask again" toggle is shown only when the bound
 * ShowViewModel's CanPreventAskAgain is true.
 */
namespace velneNex.Umbrella.Views.Messaging.Show
{
	using Windows.UI.Xaml.Controls;
	using Windows.UI.Xaml;

	public class ShowControl : Control
	{
		private ToggleButton _dontAskAgain;

		public ShowControl()
		{
			Loaded += (snd, e) => Update();
		}

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A template without the toggle part gets a detached ToggleButton instead, so Update
			// can still run without a null check on the part.
			_dontAskAgain = (GetTemplateChild("PART_DontAskAgainToggleButton") as ToggleButton) ?? new ToggleButton();

			Update();
		}

		private Presentation.Messaging.Show.ShowViewModel ViewModel
		{
			get
			{
				return DataContext as Presentation.Messaging.Show.ShowViewModel;
			}
		}

		private void Update()
		{
			var vm = ViewModel;
			if (vm == null || _dontAskAgain == null)
			{
				return;
			}

			_dontAskAgain.Visibility = vm.CanPreventAskAgain ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
