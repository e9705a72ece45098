/*
 * Wraps a .NET Stream in StreamWrapper to expose it as IRandomAccessStream; disposing the wrapper
 * disposes the stream.
 */
using System.IO;
using Windows.Storage.Streams;

namespace velneNex.Umbrella.Extensions
{
    public static class MicrosoftStreamExtensions
    {
        public static IRandomAccessStream AsRandomAccessStream(this Stream stream)
        {
            return new StreamWrapper(stream);
        }
    }
}
