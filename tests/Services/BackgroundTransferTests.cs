/*
 * Runs BackgroundTransferService against a LocalServer that each test starts and Dispose stops.
 * The tests cover a chunked download with progress and stats, paging and cancelling queued items,
 * and a POST upload. Serve picks the reply for each request: POST echoes its content type, "/slow"
 * sends ten bytes and stalls, and any other path streams the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using velneNex.Umbrella.Services.BackgroundTransfer;
using velneNex.Umbrella.Services.Contract.BackgroundTransfer;
using Xunit;

namespace velneNex.Umbrella.Tests.Services
{
	public class BackgroundTransferTests : IDisposable
	{
		/// <summary>
		/// Byte i holds i truncated to a byte, giving a known pattern to compare the downloaded
		/// content against.
		/// </summary>
		private readonly byte[] _file = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
		private readonly LocalServer _server;
		private readonly string _root;

		public BackgroundTransferTests()
		{
			_server = new LocalServer(Serve);
			_root = _server.Root;
		}

		private async Task Serve(HttpListenerContext context, byte[] body)
		{
			if (context.Request.HttpMethod == "POST")
			{
				await LocalServer.Write(context, "stored " + context.Request.ContentType);
				return;
			}
			// The full length is declared before any write, so the client knows the total size
			// even on the slow path, which stops after ten bytes.
			context.Response.ContentLength64 = _file.Length;
			if (context.Request.Url.AbsolutePath == "/slow")
			{
				// Ten bytes followed by a five second pause keep the transfer running long enough
				// to be queued, paged and cancelled.
				await context.Response.OutputStream.WriteAsync(_file, 0, 10);
				await Task.Delay(5000);
				return;
			}
			// Four writes of 25000 bytes, each flushed and followed by a 50 ms pause, give the
			// client several chances to report progress before completion.
			for (var offset = 0; offset < _file.Length; offset += 25000)
			{
				await context.Response.OutputStream.WriteAsync(_file, offset, 25000);
				await context.Response.OutputStream.FlushAsync();
				await Task.Delay(50);
			}
		}

		public void Dispose() => _server.Dispose();

		/// <summary>
		/// Opens the provider's stream for reading and copies all of it into a byte array.
		/// </summary>
		private static async Task<byte[]> ReadAll(IStreamProvider provider)
		{
			using (var stream = await provider.GetStream(StreamMode.Read, Scheduler.Default))
			{
				var content = new MemoryStream();
				stream.CopyTo(content);
				return content.ToArray();
			}
		}

		[Fact]
		public async Task A_download_reports_its_progress_and_gives_the_served_bytes()
		{
			var service = new BackgroundTransferService(Scheduler.Immediate, Scheduler.Default);
			// Replay with an early Connect records scope events from this point on, so an event
			// raised before the later FirstAsync is not missed.
			var scope = service.ObserveScope("files").Replay();
			scope.Connect();
			var stats = service.GetStats("files", Scheduler.Immediate);

			var item = service.Create("files", _root + "file");
			// ToArray collects every state until the observable completes, with a ten second
			// limit.
			var states = await (await item.Enqueue(Scheduler.Default)).ToArray().ToTask().WaitAsync(TimeSpan.FromSeconds(10));

			Assert.Equal(BackgroundTransferStep.Completed, states.Last().Step);
			Assert.Contains(states, s => s.Step == BackgroundTransferStep.Downloading && s.Progress > 0);
			Assert.Equal(_file, await ReadAll(item.DownloadContent));
			Assert.Same(item, (await scope.FirstAsync().Timeout(TimeSpan.FromSeconds(5))).Item);
			// Stats update asynchronously, so a pool thread spins for up to five seconds waiting
			// for the completed count.
			Assert.True(await Task.Run(() => System.Threading.SpinWait.SpinUntil(() => stats.Completed == 1, 5000)));
			Assert.Equal(0, stats.Running);
			// Finished items leave the queue, but not necessarily at once, so the empty queue is
			// polled.
			await Presentation.ViewModelBuildingTests.Until(async () => !(await service.GetQueue("files", i => true, 0, 10, Scheduler.Default)).Any());
		}

		[Fact]
		public async Task Queued_items_page_and_a_cancelled_one_ends_with_a_CancelException()
		{
			var service = new BackgroundTransferService(Scheduler.Default, Scheduler.Default);
			var items = Enumerable.Range(0, 3).Select(_ => service.Create("slow", _root + "slow")).ToArray();
			var states = new List<IObservable<BackgroundTransferState>>();
			foreach (var item in items)
			{
				states.Add(await item.Enqueue(Scheduler.Default));
			}

			Assert.Equal(new[] { items[2] }, (await service.GetQueue("slow", i => true, 1, 2, Scheduler.Default)).Select(s => s.Item));
			// A filter on Id narrows the queue to exactly that one item.
			Assert.Single(await service.GetQueue("slow", i => i.Id == items[1].Id, 0, 10, Scheduler.Default));

			// Subscribes to the last state before cancelling, so the CancelException that ends the
			// observable is captured.
			var cancelled = states[0].LastOrDefaultAsync().ToTask();
			await items[0].Cancel(Scheduler.Default);
			await Assert.ThrowsAsync<CancelException>(() => cancelled);
			await items[1].Remove(Scheduler.Default);
			await items[2].Remove(Scheduler.Default);
			Assert.Empty(await service.GetQueue("slow", i => true, 0, 10, Scheduler.Default));
			var stats = service.GetStats("slow", Scheduler.Immediate);
			// The cancelled item and the two removed items all count as failed, giving three.
			Assert.True(await Task.Run(() => System.Threading.SpinWait.SpinUntil(() => stats.Failed == 3, 5000)));
		}

		[Fact]
		public async Task An_upload_sends_the_stream_and_keeps_the_reply()
		{
			var service = new BackgroundTransferService(Scheduler.Default, Scheduler.Default);
			var item = service.Create("uploads", _root + "upload");
			item.Method = "POST";
			// The server echoes this content type, and the reply ends up in DownloadContent.
			item.UploadContent = new MemoryStreamProvider(new byte[] { 1, 2, 3 }, "application/octet-stream");

			var states = await (await item.Enqueue(Scheduler.Default)).ToArray().ToTask().WaitAsync(TimeSpan.FromSeconds(10));

			Assert.Equal(BackgroundTransferStep.Completed, states.Last().Step);
			// The body is compared as text, so the three bytes appear as the characters with codes
			// 1, 2 and 3.
			Assert.Equal("\u0001\u0002\u0003", _server.Requests.Single().Body);
			Assert.Equal("stored application/octet-stream", System.Text.Encoding.UTF8.GetString(await ReadAll(item.DownloadContent)));
			await service.Start(Scheduler.Default);
		}
	}
}
