using System.IO;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella
{
	public interface IStreamProvider
	{
		Task<Stream> GetStream(CancellationToken ct, StreamMode mode, System.Reactive.Concurrency.IScheduler scheduler = null);
	}

	public enum StreamMode
	{
		ReadWrite,
		Read,
		Write
	}
}
