/*
 * Checks that EnvironmentService reads the OS version from WebView.UserAgent and keeps the first
 * result for each instance. It also checks that ProcessorArchitecture throws DllNotFoundException
 * here. The static user agent is restored in finally so other tests see the original.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using velneNex.Umbrella.Services.Environment;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace velneNex.Umbrella.Tests.Services
{
	public class EnvironmentTests
	{
		[Fact]
		public async Task OsVersion_is_read_from_the_user_agent_and_ProcessorArchitecture_fails_without_the_native_call()
		{
			var userAgent = WebView.UserAgent;
			try
			{
				WebView.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; ARM)";
				var service = new EnvironmentService(TestApp.UIThread);
				Assert.Equal("Windows NT 6.2", await service.OsVersion);
				WebView.UserAgent = "Mozilla/5.0 (X11; Linux x86_64)";
				// The same instance still gives the version it read first. A new instance with a
				// user agent that has no version gives the default.
				Assert.Equal("Windows NT 6.2", await service.OsVersion);
				Assert.Equal("Windows 8", await new EnvironmentService(TestApp.UIThread).OsVersion);

				await Assert.ThrowsAsync<DllNotFoundException>(async () => await service.ProcessorArchitecture);
			}
			finally
			{
				WebView.UserAgent = userAgent;
			}
		}
	}
}
