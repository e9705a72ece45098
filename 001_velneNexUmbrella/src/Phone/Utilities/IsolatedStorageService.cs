/*
 * Implements the isolated storage contract by passing each call straight to one application-wide
 * user store, which is created through a lazy helper and held in a static field shared by every
 * instance. Each method is an explicit interface implementation, so it can only be reached through
 * the interface type.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using velneNex.Umbrella.Services.Contract.Persistence;
using System.IO.Compression;

namespace velneNex.Umbrella.Phone.Utilities
{
	public class IsolatedStorageService : IIsolatedStorageService
	{
		/// <summary>
		/// Looks up the non-public instance property named Root on IsolatedStorageFile by
		/// reflection; GetProperty returns null when no such property exists.
		/// </summary>
		private static readonly PropertyInfo RootProperty = typeof(IsolatedStorageFile).GetProperty("Root", BindingFlags.NonPublic | BindingFlags.Instance);

		private static IsolatedStorageFile _store;
		private static IsolatedStorageFile Store
		{
			get
			{
				// The store is kept in the static _store field, so every instance of the service
				// works on the same store.
				return Lazy.Get(ref _store, () => IsolatedStorageFile.GetUserStoreForApplication());
			}
		}

		void IIsolatedStorageService.CreateDirectory(string dir)
		{
			Store.CreateDirectory(dir);
		}

		void IIsolatedStorageService.DeleteFile(string file)
		{
			Store.DeleteFile(file);
		}

		bool IIsolatedStorageService.DirectoryExists(string path)
		{
			return Store.DirectoryExists(path);
		}

		bool IIsolatedStorageService.FileExists(string path)
		{
			return Store.FileExists(path);
		}

		string[] IIsolatedStorageService.GetDirectoryNames(string searchPattern)
		{
			return Store.GetDirectoryNames(searchPattern);
		}

		string[] IIsolatedStorageService.GetFileNames(string searchPattern)
		{
			return Store.GetFileNames(searchPattern);
		}

		Stream IIsolatedStorageService.OpenFile(string path, FileMode mode, FileAccess access)
		{
			return Store.OpenFile(path, mode, access);
		}

		/// <summary>
		/// Same as the three-argument overload, but also passes the FileShare mode that controls
		/// how other streams may open the same file.
		/// </summary>
		Stream IIsolatedStorageService.OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return Store.OpenFile(path, mode, access, share);
		}
	}
}
