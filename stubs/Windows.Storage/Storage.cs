/*
 * Stand-in for Windows.Storage files and folders, not the platform: the local folder is a real
 * folder on disk, and a file opens as a stream over the real file.
 */
using global::System;
using global::System.IO;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
	/// <summary>
	/// Only one member of the platform's four (ReplaceExisting, FailIfExists and OpenIfExists are
	/// absent).
	/// </summary>
	public enum CreationCollisionOption
	{
		GenerateUniqueName
	}

	public enum FileAccessMode
	{
		Read,
		ReadWrite
	}

	public interface IStorageFile
	{
		string Path { get; }

		IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode);

		IAsyncAction DeleteAsync();
	}

	public class ApplicationData
	{
		private static readonly ApplicationData _current = new ApplicationData();

		public static ApplicationData Current
		{
			get { return _current; }
		}

		public StorageFolder LocalFolder { get; } = new StorageFolder(global::System.IO.Path.Combine(
			global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.LocalApplicationData),
			"velneNex.Umbrella",
			"LocalState"));
	}

	public class StorageFolder
	{
		public StorageFolder(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		/// <summary>
		/// The options argument is ignored: a name already taken always gets a number, as
		/// GenerateUniqueName does, while the platform also honours its other options.
		/// </summary>
		public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
		{
			Directory.CreateDirectory(Path);
			var path = global::System.IO.Path.Combine(Path, desiredName);
			for (var index = 2; File.Exists(path); index++)
			{
				path = global::System.IO.Path.Combine(Path, global::System.IO.Path.GetFileNameWithoutExtension(desiredName) + " (" + index + ")" + global::System.IO.Path.GetExtension(desiredName));
			}
			File.Create(path).Dispose();
			return new AsyncOperation<StorageFile, object>(Task.FromResult(new StorageFile(path)));
		}
	}

	public class StorageFile : IStorageFile
	{
		public StorageFile(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
		{
			var stream = accessMode == FileAccessMode.Read
				? new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)
				: new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
			return new AsyncOperation<IRandomAccessStream, object>(Task.FromResult<IRandomAccessStream>(new FileRandomAccessStream(stream)));
		}

		public IAsyncAction DeleteAsync()
		{
			File.Delete(Path);
			return new AsyncAction(Task.CompletedTask);
		}
	}

	internal class FileRandomAccessStream : IRandomAccessStream, IStreamHolder
	{
		private readonly Stream _stream;
		private readonly StreamInputOutput _inputOutput;

		public FileRandomAccessStream(Stream stream)
		{
			_stream = stream;
			_inputOutput = new StreamInputOutput(stream);
		}

		public Stream Stream
		{
			get { return _stream; }
		}

		public bool CanRead
		{
			get { return _stream.CanRead; }
		}

		public bool CanWrite
		{
			get { return _stream.CanWrite; }
		}

		public ulong Position
		{
			get { return (ulong)_stream.Position; }
		}

		public ulong Size
		{
			get { return (ulong)_stream.Length; }
			set { _stream.SetLength((long)value); }
		}

		public IInputStream GetInputStreamAt(ulong position)
		{
			_stream.Position = (long)position;
			return _inputOutput;
		}

		public IOutputStream GetOutputStreamAt(ulong position)
		{
			_stream.Position = (long)position;
			return _inputOutput;
		}

		public void Seek(ulong position)
		{
			_stream.Position = (long)position;
		}

		/// <summary>
		/// Throws in this stub; the platform's file streams can be cloned.
		/// </summary>
		public IRandomAccessStream CloneStream()
		{
			throw new NotSupportedException();
		}

		public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
		{
			return _inputOutput.ReadAsync(buffer, count, options);
		}

		public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
		{
			return _inputOutput.WriteAsync(buffer);
		}

		public IAsyncOperation<bool> FlushAsync()
		{
			return _inputOutput.FlushAsync();
		}

		public void Dispose()
		{
			_stream.Dispose();
		}
	}
}
