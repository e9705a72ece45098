/*
 * Adapts a Windows Runtime IRandomAccessStream to the synchronous .NET Stream API. Each read,
 * write and flush starts the native async operation and blocks on it with Wait, so the calling
 * thread waits until the native stream finishes. Position, Length and seeking map directly onto
 * the native stream's own position and size.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;

namespace velneNex.Umbrella.Extensions
{
    // ReSharper disable once InconsistentNaming
    internal class RandomAccessStreamWrapper : Stream
    {
        private IRandomAccessStream _nativeStream;

        public RandomAccessStreamWrapper(IRandomAccessStream nativeStream)
        {
            _nativeStream = nativeStream;
        }

        /// <summary>
        /// The native stream is disposed whichever way Dispose(bool) is reached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _nativeStream.Dispose();
        }

        public override bool CanRead
        {
            get { return _nativeStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return _nativeStream.CanWrite; }
        }

        public override void Flush()
        {
            _nativeStream.FlushAsync().AsTask().Wait();
        }

        public override long Length
        {
            get { return (long) _nativeStream.Size; }
        }

        public override long Position
        {
            get { return (long) _nativeStream.Position; }
            set { _nativeStream.Seek((ulong) value); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var internalBuffer = new byte[count];
            // Partial lets the read finish with fewer than count bytes, so the copy and the return
            // value use the length actually read. The temporary buffer is always count bytes.
            var task = _nativeStream.ReadAsync(internalBuffer.AsBuffer(), (uint) count, InputStreamOptions.Partial).AsTask();
            task.Wait();
            var readLength = (int) task.Result.Length;
            Buffer.BlockCopy(internalBuffer, 0, buffer, offset, readLength);
            return readLength;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var target = offset;
            // For example, at position 100, Seek(-30, Current) targets 70. With size 50, Seek(-10,
            // End) targets 40.
            if (origin == SeekOrigin.Current) target += (long) _nativeStream.Position;
            else if (origin == SeekOrigin.End) target += (long) _nativeStream.Size;
            if (target < 0) throw new IOException("An attempt was made to move the position before the beginning of the stream.");
            _nativeStream.Seek((ulong) target);
            return (long) _nativeStream.Position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var task = _nativeStream.WriteAsync(buffer.AsBuffer(offset, count)).AsTask();
            task.Wait();
        }
    }
}
