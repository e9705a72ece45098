/*
 * Key-based cache for typed items and streams. Adding an item takes a time to live and optional
 * metadata, which defaults to null. Reads return CacheItem wrappers. Removal, clearing and
 * scavenging report completion as Unit. Every call is asynchronous through IAsyncValue.
 */
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Web.Cache
{
	using System;
	using System.IO;
	using System.Reactive;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Threading.Tasks;
	using Windows.Foundation;

	public interface ICacheService
	{
		/// <summary>
		/// TResult must be a reference type, as must T when adding an item.
		/// </summary>
		IAsyncValue<CacheItem<TResult>> GetItem<TResult>(string key) where TResult : class;

		IAsyncValue<CacheItem<Stream>> GetStream(string key);

		IAsyncValue<Unit> AddStreamAsync(string key, Stream stream, TimeSpan timeToLive, CacheMetadata[] metadata = null);

		IAsyncValue<Unit> AddItemAsync<T>(string key, T item, TimeSpan timeToLive, CacheMetadata[] metadata = null) where T : class;

		IAsyncValue<Unit> RemoveItemAsync(string key);

		IAsyncValue<Unit> ClearAsync();

		IAsyncValue<Unit> Scavenge();
	}
}
