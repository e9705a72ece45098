/*
 * Stand-in for the text boxes of Windows.UI.Xaml.Controls, not the platform: a text box keeps its
 * input scope and raises KeyUp when a key is released.
 */
using global::Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml.Controls
{
	public class TextBox : Control
	{
		public InputScope InputScope { get; set; }

		public event KeyEventHandler KeyUp;

		/// <summary>
		/// Raised by the platform (or a test) when a key is released in the box.
		/// </summary>
		public void RaiseKeyUp(KeyRoutedEventArgs e)
		{
			KeyUp?.Invoke(this, e);
		}
	}

	public class PasswordBox : Control
	{
	}
}
