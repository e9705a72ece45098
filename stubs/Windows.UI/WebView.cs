/*
 * Stand-in for the Windows.UI.Xaml WebView, not the platform: no browser runs. A page navigated to
 * as a string is loaded at once; a script function that the page defines can be invoked, and gives
 * the stand-in browser's user agent, made from this machine's operating system unless set.
 */
using global::System;
using global::System.Runtime.InteropServices;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml.Navigation
{
	public class NavigationEventArgs : EventArgs
	{
	}

	public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

namespace Windows.UI.Xaml.Controls
{
	public class WebView
	{
		private string _page = string.Empty;

		public static string UserAgent { get; set; } = "Mozilla/5.0 (" + RuntimeInformation.OSDescription + "; " + RuntimeInformation.OSArchitecture + ")";

		public event LoadCompletedEventHandler LoadCompleted;

		public void NavigateToString(string text)
		{
			_page = text;
			LoadCompleted?.Invoke(this, new NavigationEventArgs());
		}

		public string InvokeScript(string scriptName, string[] arguments)
		{
			if (!_page.Contains("function " + scriptName))
			{
				throw new InvalidOperationException("The page defines no function " + scriptName + ".");
			}
			return UserAgent;
		}
	}
}
