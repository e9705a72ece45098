/*
 * File and folder operations on the application's isolated storage, in the shape of System.IO
 * calls: existence checks, listings by search pattern, deletion, and opening streams with
 * FileMode, FileAccess and an optional FileShare.
 */
using System.IO;

namespace velneNex.Umbrella.Services.Contract.Persistence
{
	/// <summary>
	/// The files and folders of the application's isolated storage.
	/// </summary>
	public interface IIsolatedStorageService
	{
		void CreateDirectory(string dir);

		void DeleteFile(string file);

		bool DirectoryExists(string path);

		bool FileExists(string path);

		string[] GetDirectoryNames(string searchPattern);

		string[] GetFileNames(string searchPattern);

		Stream OpenFile(string path, FileMode mode, FileAccess access);

		Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share);
	}
}
