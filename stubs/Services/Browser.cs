/*
 * Stand-in for the device's web browser, not a browser: it records each Uri it is asked to open and
 * answers whether it could open it (an absolute http or https Uri). It implements the library's
 * IBrowser, so it is built with the tests rather than with the other stand-ins.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	public class Browser : IBrowser
	{
		public List<Uri> Opened { get; } = new List<Uri>();

		public Task<bool> NavigateToAsync(CancellationToken ct, Uri uri, DesiredViewSize size, DesiredViewPosition position)
		{
			lock (Opened)
			{
				Opened.Add(uri);
			}
			return Task.FromResult(uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps));
		}
	}
}
