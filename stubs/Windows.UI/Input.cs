/*
 * Stand-in for Windows.UI.Xaml.Input, not the platform: key and tap event arguments that a handler
 * marks handled and the input scope of a text box with its names.
 */
using System.Collections.Generic;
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

	public class InputScopeName
	{
		public InputScopeName(InputScopeNameValue nameValue)
		{
			NameValue = nameValue;
		}

		public InputScopeNameValue NameValue { get; }
	}

	public class InputScope
	{
		public IList<InputScopeName> Names { get; } = new List<InputScopeName>();
	}
}
