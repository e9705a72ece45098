/*
 * Browser extensions that take a string or a Uri and navigate with default view size and position,
 * wrapping the cancellable task in an async value.
 */
using System;

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	public static class IBrowserExtensions
	{
		public static IAsyncValue<bool> NavigateToAsync(this IBrowser browser, string url)
		{
			// RelativeOrAbsolute accepts relative strings; a malformed string throws here,
			// synchronously, before any navigation starts.
			var uri = new Uri(url, UriKind.RelativeOrAbsolute);
			return NavigateToAsync(browser, uri);
		}

		public static IAsyncValue<bool> NavigateToAsync(this IBrowser browser, Uri uri)
		{
			return AsyncValue.FromTask(async ct =>
				await browser.NavigateToAsync(ct, uri, DesiredViewSize.Default, DesiredViewPosition.Default));
		}
	}
}
