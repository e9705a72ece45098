/*
 * Tests device-level services. IsolatedStorageService is checked for file and directory
 * operations. BackButtonManager must choose among prioritized handlers that are fed a stream of
 * cancellable presses. LocationAndStatus is checked for the text it produces, and HardwareHelper
 * for how it reads the screen layout. UdpLogger must send the log lines its level admits to a
 * loopback UDP port, and its host, level and enabled flag must be read back by a new instance.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using Android.Content.Res;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using velneNex.Umbrella.Phone.Utilities;
using velneNex.Umbrella.Services;
using velneNex.Umbrella.Services.Contract.Persistence;
using velneNex.Umbrella.Services.Input;
using velneNex.Umbrella.Services.Location;
using Xunit;

namespace velneNex.Umbrella.Tests.Infrastructure
{
	public class ServicesTests
	{
		[Fact]
		public void IsolatedStorageService_creates_lists_opens_and_deletes_files()
		{
			IIsolatedStorageService storage = new IsolatedStorageService();
			storage.CreateDirectory("tests");
			Assert.True(storage.DirectoryExists("tests"));
			using (var writer = new StreamWriter(storage.OpenFile("tests/a.txt", FileMode.Create, FileAccess.Write)))
			{
				writer.Write("content");
			}

			// GetFileNames returns bare names that match the pattern, not paths that include the
			// directory.
			Assert.Contains("a.txt", storage.GetFileNames("tests/*"));
			Assert.Contains("tests", storage.GetDirectoryNames("*"));
			using (var reader = new StreamReader(storage.OpenFile("tests/a.txt", FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				Assert.Equal("content", reader.ReadToEnd());
			}

			storage.DeleteFile("tests/a.txt");
			Assert.False(storage.FileExists("tests/a.txt"));
		}

		[Fact]
		public async Task BackButtonManager_runs_the_first_handler_that_can_handle_and_cancels_the_press()
		{
			var presses = new Subject<Cancellable>();
			var manager = new BackButtonManager(presses);
			var handled = new List<string>();
			var canHandleFirst = new BehaviorSubject<bool>(false);

			// The handler registered with 500 starts unable to handle, while the one with 1000
			// always can.
			manager.RegisterHandler(500, canHandleFirst, async ct => handled.Add("500"), Scheduler.Immediate);
			var second = manager.RegisterHandler(1000, Observable.Return(true), async ct => handled.Add("1000"), Scheduler.Immediate);

			var press = new Cancellable();
			presses.OnNext(press);
			// Only the 1000 handler can take this press, so it runs and the press is cancelled.
			Assert.True(press.IsCancelled);

			canHandleFirst.OnNext(true);
			// Both handlers can now handle the press, and the one registered with 500 is chosen,
			// so "500" is added after the earlier "1000".
			presses.OnNext(new Cancellable());
			// Waits 50 ms before reading the list of handled presses.
			await Task.Delay(50);
			Assert.Equal(new[] { "1000", "500" }, handled);

			canHandleFirst.OnNext(false);
			second.Dispose();
			var ignored = new Cancellable();
			presses.OnNext(ignored);
			// The 500 handler can no longer handle and the 1000 one is disposed, so no handler
			// takes the press and it stays uncancelled.
			Assert.False(ignored.IsCancelled);
			manager.Dispose();
		}

		[Fact]
		public void LocationAndStatus_and_HardwareHelper_read_their_sources()
		{
			// Without a position, the text is the status followed by a placeholder.
			Assert.Equal("NoData: -NO LOCATION-", new LocationAndStatus(null, GeoPositionStatus.NoData).ToString());
			var position = new GeoPosition<GeoCoordinate>(new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero), new GeoCoordinate(45.5, -73.25));
			// With a position, the text starts with the status, then latitude and longitude.
			Assert.StartsWith("Ready: 45.5, -73.25(", new LocationAndStatus(position, GeoPositionStatus.Ready).ToString());

			// When the screen layout reports an extra large size, HardwareHelper reports the
			// device as not handheld.
			Uno.UI.ContextHelper.Current.Resources.Configuration.ScreenLayout = ScreenLayout.SizeXlarge | (ScreenLayout)0x10;
			Assert.False(HardwareHelper.IsHandheld);
		}

		[Fact]
		public void UdpLogger_sends_the_lines_its_level_admits_and_keeps_its_configuration()
		{
			TestApp.Setup();
			// Publishes the isolated storage service in the freshly set up test context before the
			// logger is created.
			TestApp.Context.Publish<IIsolatedStorageService>(new IsolatedStorageService());
			using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 55852)))
			{
				// With a 5 s receive timeout, Receive throws instead of blocking forever when no
				// datagram arrives.
				receiver.Client.ReceiveTimeout = 5000;
				var logger = new UdpLogger(Scheduler.Immediate, Scheduler.Immediate, new DefaultLoggingFormatter());
				LogManager.Repository.Register(logger);
				logger.RemoteHost = "127.0.0.1";
				logger.IsEnabled = true;
				logger.LogLevel = LogLevel.Warn;
				var log = LogManager.GetLogger("Udp");

				// Info is below the Warn level, so only the Warn line is sent and the first
				// datagram received must hold it.
				log.Info("dropped line");
				log.Warn("sent line");
				var remote = new IPEndPoint(IPAddress.Any, 0);
				var text = Encoding.UTF8.GetString(receiver.Receive(ref remote));
				Assert.Contains("[WARN][Udp] sent line", text);

				logger.IsEnabled = false;
				logger.LogLevel = LogLevel.Fatal;
				// A logger created afterwards reads back the host, level and enabled flag set on
				// the first one.
				var reloaded = new UdpLogger(Scheduler.Immediate, Scheduler.Immediate, new DefaultLoggingFormatter());
				Assert.Equal("127.0.0.1", reloaded.RemoteHost);
				Assert.Equal(LogLevel.Fatal, reloaded.LogLevel);
				Assert.False(reloaded.IsEnabled);
			}
		}
	}
}
