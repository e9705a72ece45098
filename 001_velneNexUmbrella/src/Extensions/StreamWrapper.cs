/*
 * Adapts a .NET Stream to IRandomAccessStream. The constructor creates one input adapter if the
 * stream can read and one output adapter if it can write. Reads, writes and flushes go through
 * those adapters and throw InvalidOperationException when the matching one was not created. Size
 * and seeking act on the source stream, and Position is kept in a field only for streams that
 * cannot seek.
 */
using System;
using System.IO;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace velneNex.Umbrella.Extensions
{
    // ReSharper disable once InconsistentNaming
    internal class StreamWrapper : IRandomAccessStream
    {
        private Stream _sourceStream;
        private IInputStream _inputStream;
        private IOutputStream _outputStream;

        public StreamWrapper(Stream underlyingstream)
        {
            _sourceStream = underlyingstream;

            if (_sourceStream.CanRead)
            {
                _inputStream = _sourceStream.AsInputStream();
            }
            if (_sourceStream.CanWrite)
            {
                _outputStream = _sourceStream.AsOutputStream();
            }
        }

        #region Implementation of IRandomAccessStream

        public IInputStream GetInputStreamAt(ulong position)
        {
            // Moves the source stream and returns the same adapter on every call, so all streams
            // obtained this way share one position.
            _sourceStream.Position = (long) position;
            return _inputStream;
        }

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            _sourceStream.Position = (long) position;
            return _outputStream;
        }

        public ulong Size
        {
            get { return (ulong) _sourceStream.Length; }
            // Setting Size truncates or extends the source through SetLength.
            set { _sourceStream.SetLength((long) value); }
        }

        public bool CanRead
        {
            get { return _sourceStream.CanRead; }
        }

        public bool CanWrite
        {
            get { return _sourceStream.CanWrite; }
        }

        public IRandomAccessStream CloneStream()
        {
            throw new NotImplementedException();
        }

        private ulong _position;

        public ulong Position
        {
            // For a non-seekable source this reports the last value passed to Seek: after
            // Seek(10), Position is 10 while the source is untouched.
            get { return _sourceStream.CanSeek ? (ulong) _sourceStream.Position : _position; }
            private set { _position = value; }
        }

        public void Seek(ulong position)
        {
            // The field is updated on every Seek so that it is ready whenever the source cannot
            // seek.
            Position = position;
            if (_sourceStream.CanSeek)
            {
                _sourceStream.Seek((long) position, SeekOrigin.Begin);
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Disposes the source stream itself, not just the adapters.
            _sourceStream.Dispose();
        }

        #endregion

        #region Implementation of IInputStream

        public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count,
            InputStreamOptions options)
        {
            if (!CanRead) { throw new InvalidOperationException("This stream is write only"); }
            return _inputStream.ReadAsync(buffer, count, options);
        }

        #endregion

        #region Implementation of IOutputStream

        public IAsyncOperation<bool> FlushAsync()
        {
            if (!CanWrite) { throw new InvalidOperationException("This stream is read only"); }
            return _outputStream.FlushAsync();
        }

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            if (!CanWrite) { throw new InvalidOperationException("This stream is read only"); }
            return _outputStream.WriteAsync(buffer);
        }

        #endregion
    }
}
