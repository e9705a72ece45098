/*
 * Keeps content in memory. A stream opened to write (or to read and write) stores what it holds
 * when it is disposed; Truncate starts it empty.
 */
using System.IO;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella
{
	public class MemoryStreamProvider : IStreamProvider
	{
		private byte[] _content;

		public MemoryStreamProvider(byte[] content = null, string contentType = null)
		{
			_content = content ?? new byte[0];
			ContentType = contentType;
		}

		public string ContentType { get; set; }

		public IAsyncValue<Stream> GetStream(StreamMode mode, IScheduler scheduler)
		{
			return AsyncValue.DeferredStart<Stream>(
				() => mode == StreamMode.Read
					? new MemoryStream(_content, false)
					: new ContentStream(this, mode == StreamMode.Truncate ? new byte[0] : _content),
				scheduler);
		}

		private class ContentStream : MemoryStream
		{
			private readonly MemoryStreamProvider _owner;

			public ContentStream(MemoryStreamProvider owner, byte[] content)
			{
				_owner = owner;
				Write(content, 0, content.Length);
				Position = 0;
			}

			protected override void Dispose(bool disposing)
			{
				_owner._content = ToArray();
				base.Dispose(disposing);
			}
		}
	}
}
