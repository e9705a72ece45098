using System.IO;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella
{
	public interface IStreamProvider
	{
		/// <summary>
		/// The type of the content, as an HTTP Content-Type.
		/// </summary>
		string ContentType { get; }

		IAsyncValue<Stream> GetStream(StreamMode mode, System.Reactive.Concurrency.IScheduler scheduler);
	}

	public enum StreamMode
	{
		ReadWrite,
		Read,
		Write,
		Truncate
	}
}
