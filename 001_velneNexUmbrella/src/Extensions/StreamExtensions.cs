using System.IO;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Extensions
{
	public static class StreamExtensions
	{
		/// <summary>
		/// Reads the rest of the stream.
		/// </summary>
		public static async Task<byte[]> ReadBytesAsync(this Stream stream)
		{
			var content = new MemoryStream();
			await stream.CopyToAsync(content);
			return content.ToArray();
		}
	}
}
