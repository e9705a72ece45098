/*
 * Stand-in for the Windows.UI.Xaml control templates, text input and taps of Uno on Android, and
 * for the browser, not the platform: the forms that the messaging views and the ads views use.
 */
using global::System;
using global::System.Threading;
using global::System.Threading.Tasks;
using Android.Views;
using Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml.Controls
{
	public class ControlTemplate : DataTemplate
	{
		public ControlTemplate(Func<View> build) : base(build)
		{
		}
	}

	public class TextBox : Control
	{
		public InputScopeNameValue InputScope { get; set; }
	}

	public class PasswordBox : Control
	{
	}
}

namespace Windows.UI.Xaml.Input
{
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
}

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	public enum DesiredViewSize
	{
		Default
	}

	public enum DesiredViewPosition
	{
		Default
	}

	public interface IBrowser
	{
		Task<bool> NavigateToAsync(CancellationToken ct, Uri uri, DesiredViewSize size, DesiredViewPosition position);
	}
}

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	/// <summary>
	/// Stand-in browser: opens nothing, records the addresses it was asked to open, and reports a
	/// navigation as done for an absolute address.
	/// </summary>
	public class StandInBrowser : IBrowser
	{
		public global::System.Collections.Concurrent.ConcurrentQueue<Uri> Opened { get; } = new global::System.Collections.Concurrent.ConcurrentQueue<Uri>();

		public Task<bool> NavigateToAsync(CancellationToken ct, Uri uri, DesiredViewSize size, DesiredViewPosition position)
		{
			ct.ThrowIfCancellationRequested();
			Opened.Enqueue(uri);
			return Task.FromResult(uri.IsAbsoluteUri);
		}
	}
}
