/*
 * Stand-in for Windows.UI.Xaml.Input, not the platform: key and tap event arguments that a handler
 * marks handled, the input scope names of a text box, and a focus manager that keeps the focused
 * element and moves the focus to the next element of the same parent.
 */
using global::Windows.System;

namespace Windows.UI.Xaml.Input
{
	public class KeyRoutedEventArgs : RoutedEventArgs
	{
		public KeyRoutedEventArgs(VirtualKey key)
		{
			Key = key;
		}

		public VirtualKey Key { get; }

		public bool Handled { get; set; }
	}

	public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

	public class TappedRoutedEventArgs : RoutedEventArgs
	{
		public bool Handled { get; set; }
	}

	public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

	public enum InputScopeNameValue
	{
		Default,
		EmailSmtpAddress
	}

	public enum FocusNavigationDirection
	{
		Next
	}

	public static class FocusManager
	{
		private static FrameworkElement _focused;

		/// <summary>
		/// Gives the focus to an element (the platform does so when the user touches it).
		/// </summary>
		public static void Focus(FrameworkElement element)
		{
			_focused = element;
		}

		/// <summary>
		/// Moves the focus to the element after the focused one under its parent.
		/// </summary>
		public static bool TryMoveFocus(FocusNavigationDirection direction)
		{
			var parent = _focused?.Parent;
			if (parent == null)
			{
				return false;
			}
			var index = 0;
			while (parent.GetChildAt(index) != _focused)
			{
				index++;
			}
			index++;
			if (index >= parent.ChildCount || !(parent.GetChildAt(index) is FrameworkElement next))
			{
				return false;
			}
			_focused = next;
			return true;
		}
	}
}
