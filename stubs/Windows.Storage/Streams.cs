/*
 * Stand-in for the Windows.Storage.Streams types, not the platform: a buffer is a window on a byte
 * array, and the input and output streams read and write a .NET Stream.
 */
using global::System;
using global::System.IO;
using global::System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
	public enum InputStreamOptions
	{
		None,
		Partial,
		ReadAhead
	}

	public interface IBuffer
	{
		uint Capacity { get; }

		uint Length { get; set; }
	}

	public interface IInputStream : IDisposable
	{
		IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
	}

	public interface IOutputStream : IDisposable
	{
		IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);

		IAsyncOperation<bool> FlushAsync();
	}

	public interface IRandomAccessStream : IInputStream, IOutputStream
	{
		bool CanRead { get; }

		bool CanWrite { get; }

		ulong Position { get; }

		ulong Size { get; set; }

		IInputStream GetInputStreamAt(ulong position);

		IOutputStream GetOutputStreamAt(ulong position);

		void Seek(ulong position);

		IRandomAccessStream CloneStream();
	}

	/// <summary>
	/// A buffer over a part of a byte array.
	/// </summary>
	public class ArrayBuffer : IBuffer
	{
		public ArrayBuffer(byte[] array, int offset, int capacity, int length)
		{
			Array = array;
			Offset = offset;
			Capacity = (uint)capacity;
			Length = (uint)length;
		}

		public byte[] Array { get; private set; }

		public int Offset { get; private set; }

		public uint Capacity { get; private set; }

		public uint Length { get; set; }
	}

	/// <summary>
	/// A stream of the stand-in over a .NET stream.
	/// </summary>
	internal interface IStreamHolder
	{
		Stream Stream { get; }
	}

	internal class StreamInputOutput : IInputStream, IOutputStream, IStreamHolder
	{
		private readonly Stream _stream;

		public StreamInputOutput(Stream stream)
		{
			_stream = stream;
		}

		public Stream Stream
		{
			get { return _stream; }
		}

		public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
		{
			// Only buffers made by AsBuffer work here: any other IBuffer fails the cast, where the
			// platform accepts any buffer.
			var target = (ArrayBuffer)buffer;
			return new AsyncOperation<IBuffer, uint>(Read(target, (int)Math.Min(count, target.Capacity)));
		}

		private async Task<IBuffer> Read(ArrayBuffer target, int count)
		{
			target.Length = (uint)await _stream.ReadAsync(target.Array, target.Offset, count);
			return target;
		}

		public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
		{
			var source = (ArrayBuffer)buffer;
			return new AsyncOperation<uint, uint>(_stream
				.WriteAsync(source.Array, source.Offset, (int)source.Length)
				.ContinueWith(t => { t.GetAwaiter().GetResult(); return source.Length; }));
		}

		public IAsyncOperation<bool> FlushAsync()
		{
			return new AsyncOperation<bool, object>(_stream.FlushAsync().ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
		}

		public void Dispose()
		{
			_stream.Dispose();
		}
	}
}

namespace System.IO
{
	public static class StreamExtensions
	{
		public static global::Windows.Storage.Streams.IInputStream AsInputStream(this Stream stream)
		{
			return new global::Windows.Storage.Streams.StreamInputOutput(stream);
		}

		public static global::Windows.Storage.Streams.IOutputStream AsOutputStream(this Stream stream)
		{
			return new global::Windows.Storage.Streams.StreamInputOutput(stream);
		}

		/// <summary>
		/// Only streams of this stub work: any other IInputStream fails the cast, where the
		/// platform wraps it in an adapter stream.
		/// </summary>
		public static Stream AsStreamForRead(this global::Windows.Storage.Streams.IInputStream stream)
		{
			return ((global::Windows.Storage.Streams.IStreamHolder)stream).Stream;
		}

		public static Stream AsStream(this global::Windows.Storage.Streams.IRandomAccessStream stream)
		{
			return ((global::Windows.Storage.Streams.IStreamHolder)stream).Stream;
		}
	}
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
	public static class ByteArrayExtensions
	{
		public static global::Windows.Storage.Streams.IBuffer AsBuffer(this byte[] source)
		{
			return source.AsBuffer(0, source.Length);
		}

		public static global::Windows.Storage.Streams.IBuffer AsBuffer(this byte[] source, int offset, int length)
		{
			return new global::Windows.Storage.Streams.ArrayBuffer(source, offset, length, length);
		}
	}
}
