/*
 * Stores byte streams in the app's local storage under string keys, with one data file and one
 * metadata file per entry. Each key is hashed with FNV-1a into a subfolder name below a root
 * folder. A lookup lists that subfolder's .info2 files, loads each as a CacheFile and matches the
 * stored key, unless _fileLists already holds that folder's entries. WriteStream commits the data
 * file, named by the entry's Guid, before saving the metadata beside it. GetStream reads the whole
 * data file into memory, while Remove and the scavenger delete metadata first and data second. The
 * root folder is resolved lazily and shared by every path, and code that indexes _folderCache
 * expects EnsureFolder to have run for that folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.Storage.Streams;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Web.Cache
{
    public class HashedIsoStoreCache
    {
        /// <summary>
        /// Metadata for one entry: the key, when it was written, how long it lives, and the Guid
        /// that names both its data file and its "&lt;guid&gt;.info2" file. _folder is the
        /// subfolder that Save writes the .info2 file into.
        /// </summary>
        public class CacheFile
        {
            private HashedIsoStoreCache _service;
            private IStorageFolder _folder;

            public CacheFile(HashedIsoStoreCache service, IStorageFolder folder)
            {
                _service = service;
                _folder = folder;
            }

            /// <summary>
            /// Gets or sets the unique id. The CacheFile doesn't manage the generation of the Guid,
            /// so the outside world needs to generate it.
            /// </summary>
            /// <value>
            /// The unique id.
            /// </value>
            public Guid UniqueId { get; set; }

            public string CacheKey { get; set; }

            public DateTime CreationTime { get; set; }

            public TimeSpan TimeToLive { get; set; }

            /// <summary>
            /// Fills this instance in the order Save writes the fields: a version short (read and
            /// ignored), the key, creation ticks read as UTC, then lifetime ticks. The Guid comes
            /// from the file name, so "&lt;guid&gt;.info2" yields that Guid, and any text after an
            /// underscore is dropped. Every exception is caught and logged and this instance is
            /// returned, so the retry wrapper never sees a failure from here.
            /// </summary>
            public async Task<CacheFile> Load(StorageFile infoFileName)
            {
                return await FuncExtensions.Retry<CacheFile>(async delegate
                {
                    try
                    {
                        using (var randomStream = await infoFileName.OpenAsync(FileAccessMode.Read))
                        {
                            var stream = randomStream.AsStreamForRead();
                            // A zero-length file has no header, so returning before any read
                            // avoids an EndOfStreamException and leaves UniqueId as Guid.Empty,
                            // which InnerGetCacheEntry filters out.
                            if (randomStream.Size == 0)
                            {
                                _log.DebugFormat("WARNING: File " + infoFileName + " length is zero.");
                                return this;
                            }

                            using (var reader = new BinaryReader(stream))
                            {
                                reader.ReadInt16();
                                CacheKey = reader.ReadString();
                                CreationTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                                TimeToLive = new TimeSpan(reader.ReadInt64());
                                // UniqueId is assigned last, so a failure at any earlier read
                                // leaves it Guid.Empty as well.
                                UniqueId = new Guid(Path.GetFileNameWithoutExtension(infoFileName.Path).Split('_')[0]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat(ex);
                    }

                    return this;
                }, CacheFileAccessTries);
            }

            /// <summary>
            /// WriteStream awaits it, so an entry is written before WriteStream returns, and a failed
            /// write is retried and then reaches the caller.
            /// </summary>
            public async Task Save()
            {
                // The name must match what Load parses and GetInfoFileName builds: the Guid's
                // default string form plus .info2.
                var fileName = UniqueId + MetadataExtension;

                await FuncExtensions.Retry(async delegate
                {
                    try
                    {
                        await _service.DirectoryHash(CacheKey);
                        // OpenIfExists reuses an existing entry's file; the transacted write
                        // replaces its content only at CommitAsync, so a failure before that
                        // leaves the previous metadata in place.
                        var infoFile = await _folder.CreateFileAsync(fileName, CreationCollisionOption.OpenIfExists);
                        using (var transaction = await infoFile.OpenTransactedWriteAsync())
                        {
                            using (var writer = new BinaryWriter(transaction.Stream.AsStreamForWrite(), Encoding.UTF8))
                            {
                                // Field order here is the order Load reads them, so changing one
                                // requires changing the other.
                                writer.Write((short)1); // version
                                writer.Write(CacheKey);
                                writer.Write(CreationTime.Ticks);
                                writer.Write(TimeToLive.Ticks);
                            }

                            await transaction.CommitAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat(ex);
                        throw;
                    }
                }, CacheFileAccessTries);
            }

            /// <summary>
            /// Builds the full path of the .info2 file from the key's hashed folder plus
            /// "&lt;guid&gt;.info2"; Remove and the scavenger open the file by this path.
            /// </summary>
            public async Task<string> GetInfoFileName()
            {
                var persistentFileName = UniqueId + MetadataExtension;

                return Path.Combine(await _service.DirectoryHash(CacheKey), persistentFileName);
            }
        }

        /// <summary>
        /// Attempt count passed to FuncExtensions.Retry by every disk operation in this class.
        /// </summary>
        private const int CacheFileAccessTries = 3;

        private readonly string CacheDirectoryPrefix;

        /// <summary>
        /// Set by GetCacheRoot on first use. EnsureFolder compares paths with it, so it has to be
        /// set first, which calling DirectoryHash does.
        /// </summary>
        private StorageFolder _cacheDirectory;

        /// <summary>
        /// Entry lists keyed by hashed folder path. GetCacheEntry uses a list found here instead of
        /// reading the folder, and WriteStream (for a new key), the scavenger and ClearCache remove
        /// lists so the next lookup rereads the disk.
        /// </summary>
        private readonly SynchronizedDictionary<string, CacheFile[]> _fileLists = new SynchronizedDictionary<string, CacheFile[]>();

        /// <summary>
        /// StorageFolder objects keyed by the same folder paths and filled by EnsureFolder.
        /// </summary>
        private readonly SynchronizedDictionary<string, StorageFolder> _folderCache = new SynchronizedDictionary<string, StorageFolder>();

        private const string MetadataExtension = ".info2";

        private static readonly ILog _log = LogManager.GetLogger("HashedIsoStoreCache");

        private IScheduler _writeScheduler;
        private IScheduler _readScheduler;
        private IScheduler _cleanupScheduler;

        public HashedIsoStoreCache(IScheduler readScheduler, IScheduler writeScheduler, IScheduler cleanupScheduler, string cacheDirectoryPrefix = "Cache", bool scavengingEnabled = true)
        {
            _writeScheduler = writeScheduler;
            _readScheduler = readScheduler;
            _cleanupScheduler = cleanupScheduler;
            CacheDirectoryPrefix = cacheDirectoryPrefix;

            // When enabled, one scavenging pass runs on the cleanup scheduler 20 seconds after
            // construction; its outcome is only logged.
            if (scavengingEnabled)
            {
                _cleanupScheduler.Schedule(TimeSpan.FromSeconds(20),
                    () => ScavengeEntries()
                        .Subscribe(_ =>
                        {
                            this.Log().Info("Scavenging done.");
                        }, e =>
                        {
                            this.Log().Error("Scavenging failed", e);
                        }));
            }
        }

        /// <summary>
        /// Finds the folder named CacheDirectoryPrefix in the local folder, or creates it if
        /// absent. It tries up to three times, pausing half a second after each failed try, and
        /// keeps the first success for later calls.
        /// </summary>
        private async Task<StorageFolder> GetCacheRoot()
        {
            // The root folder is resolved once per instance, from that instance's own prefix.
            if (_cacheDirectory == null)
            {
                for (var i = 0; i < 3; i++)
                {
                    try
                    {
                        var directories = await ApplicationData.Current.LocalFolder.GetFoldersAsync();
                        _cacheDirectory = directories.FirstOrDefault(f => f.Name == CacheDirectoryPrefix);
                        if (_cacheDirectory == null)
                        {
                            _cacheDirectory = await ApplicationData.Current.LocalFolder.CreateFolderAsync(CacheDirectoryPrefix);
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat(ex);
                    }
                    await Task.Delay(TimeSpan.FromSeconds(0.5));
                }
                _log.DebugFormat("Using cache directory {0}", _cacheDirectory.Path);
            }
            return _cacheDirectory;
        }

        /// <summary>
        /// Forgets every cached list, then deletes the files inside each subfolder of the root; the
        /// subfolders themselves and any files lying directly in the root remain.
        /// </summary>
        public async Task ClearCache()
        {
            _fileLists.Clear();
            var root = await GetCacheRoot();
            foreach (var subFolder in await root.GetFoldersAsync())
            {
                foreach (var file in await subFolder.GetFilesAsync())
                {
                    await file.DeleteAsync();
                }
            }
        }

        /// <summary>
        /// Unlike GetCacheRoot, this neither keeps the folder nor creates it when missing.
        /// </summary>
        private async Task<StorageFolder> GetStore()
        {
            return await ApplicationData.Current.LocalFolder.GetFolderAsync(CacheDirectoryPrefix);
        }

        /// <summary>
        /// Deletes the entry's metadata before its data file. A key with no entry does nothing, and
        /// any failure is logged and rethrown.
        /// </summary>
        public async Task Remove(string key)
        {
            try
            {
                var directory = await DirectoryHash(key);
                var file = await GetCacheEntry(key, directory);
                if (file != null)
                {
                    var infoFile = await file.GetInfoFileName();
                    await (await StorageFile.GetFileFromPathAsync(infoFile)).DeleteAsync();

                    await (await StorageFile.GetFileFromPathAsync(Path.Combine(directory, file.UniqueId.ToString()))).DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when no metadata matches the key. Otherwise the data file is read fully
        /// into a MemoryStream, so the file is closed before the caller reads, and the item carries
        /// the entry's creation time.
        /// </summary>
        public async Task<CacheItem<Stream>> GetStream(string key)
        {
            using (Performance.Measure("HashedIsoStoreCache.GetStream"))
            {
                return await FuncExtensions.Retry<CacheItem<Stream>>(async delegate
                {
                    try
                    {
                        var directory = await DirectoryHash(key);
                        var file = await GetCacheEntry(key, directory);
                        if (file != null)
                        {
                            var f = await StorageFile.GetFileFromPathAsync(directory + "\\" + file.UniqueId);
                            using (var randomStream = await f.OpenAsync(FileAccessMode.Read))
                            {
                                var stream = randomStream.AsStreamForRead();
                                // The file size has to fit in an int for this buffer.
                                var buffer = new byte[(int)randomStream.Size];
                                await stream.ReadExactlyAsync(buffer, 0, buffer.Length);
                                return new CacheItem<Stream>(file.CreationTime, new MemoryStream(buffer));
                            }
                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat(ex);
                        throw;
                    }
                }, CacheFileAccessTries);
            }
        }

        /// <summary>
        /// Distinct keys can hash to the same folder, so the entry is found by exact key
        /// comparison; the result is null when nothing matches.
        /// </summary>
        private async Task<CacheFile> GetCacheEntry(string key, string directory)
        {
            var cacheFile = _fileLists.GetValueOrDefault(directory);
            if (cacheFile == null)
            {
                cacheFile = await InnerGetCacheEntry(directory);
            }

            return cacheFile.FirstOrDefault(file => file.CacheKey == key);
        }

        /// <summary>
        /// Makes sure the folder exists, lists its .info2 files with the indexer bypassed so
        /// results come straight from the file system, and loads each one.
        /// </summary>
        private async Task<CacheFile[]> InnerGetCacheEntry(string directory)
        {
            using (Performance.Measure("HashedIsoStoreCache.InnerGetCacheEntry"))
            {
                await EnsureFolder(directory);

                var folder = _folderCache[directory];
                var queryOptions = new QueryOptions(CommonFileQuery.DefaultQuery, new List<string> { MetadataExtension })
                {
                    IndexerOption = IndexerOption.DoNotUseIndexer
                };
                var infoFiles = await folder.CreateFileQueryWithOptions(queryOptions).GetFilesAsync();
                // The query's type filter is checked again here with a case-insensitive suffix
                // test.
                var cacheFileTasks = infoFiles
                    .Where(file => file.Path.EndsWith(MetadataExtension, StringComparison.OrdinalIgnoreCase))
                    .Select(file => new
                    {
                        file,
                        load = new CacheFile(this, folder).Load(file),
                    })
                    .Select(f => AsyncValue.FromTask(() => f.load, _readScheduler, _readScheduler));

                // Merge allows at most two of the wrapped loads to be subscribed at once, on the
                // read scheduler. Entries whose UniqueId stayed empty are dropped and the rest are
                // gathered into one array.
                return await Observable
                        .Merge(cacheFileTasks, 2, _readScheduler)
                        .Where(cf => cf.UniqueId != Guid.Empty)
                        .ToArray();
            }
        }

        /// <summary>
        /// Stores the stream's remaining content under key with the given lifetime. An existing
        /// entry keeps its Guid and gets a new creation time and lifetime, while a new key gets a
        /// fresh Guid.
        /// </summary>
        public async Task WriteStream(string key, Stream stream, TimeSpan timeToLive)
        {
            using (Performance.Measure("HashedIsoStoreCache.WriteStream"))
            {
                await FuncExtensions.Retry(async delegate
                {
                    var directory = await DirectoryHash(key);
                    var file = await GetCacheEntry(key, directory);
                    if (file == null)
                    {
                        // Indexing _folderCache here expects EnsureFolder to have run for this
                        // folder, as the listing in GetCacheEntry does.
                        file = new CacheFile(this, _folderCache[directory])
                        {
                            UniqueId = Guid.NewGuid(),
                            CacheKey = key,
                            CreationTime = DateTime.UtcNow,
                            TimeToLive = timeToLive
                        };

                        // The cached list for this folder lacks the new entry, so removing it
                        // makes the next lookup reread the folder and find it.
                        _fileLists.Remove(directory);
                    }
                    else
                    {
                        file.CreationTime = DateTime.UtcNow;
                        file.TimeToLive = timeToLive;
                    }

                    var fileName = Path.Combine(directory, file.UniqueId.ToString());

                    await EnsureFolder(directory);

                    try
                    {
                        var folder = _folderCache[directory];
                        // ReplaceExisting overwrites an existing entry's data, and the new content
                        // becomes visible only at CommitAsync.
                        var cacheFile = await folder.CreateFileAsync(file.UniqueId.ToString(), CreationCollisionOption.ReplaceExisting);
                        using (var cacheFileStream = await cacheFile.OpenTransactedWriteAsync())
                        {
                            using (var stm = cacheFileStream.Stream.AsStreamForWrite())
                            {
                                // Copies synchronously, from the input stream's current position
                                // to its end.
                                stream.CopyTo(stm);
                            }
                            await cacheFileStream.CommitAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat(ex);
                        throw;
                    }

                    // For a new key, metadata is written only after the data is committed, so a
                    // listing does not find its .info2 before its data file exists.
                    await file.Save();
                }, CacheFileAccessTries);
            }
        }

        /// <summary>
        /// Visits every hashed folder in random order, reads its entries from disk and deletes each
        /// one whose creation time plus lifetime lies before the cleanup scheduler's clock in UTC.
        /// For example, an entry written at 10:00 UTC with a one-hour lifetime is deleted by a pass
        /// at 11:00:01 UTC.
        /// </summary>
        public IAsyncValue<Unit> ScavengeEntries()
        {
            return AsyncValue.FromTask(async delegate
            {
                var root = await GetCacheRoot();
                var folders = await root.GetFoldersAsync();

                foreach (var folder in folders.OrderBy(_ => Guid.NewGuid()))
                {
                    var files = await InnerGetCacheEntry(folder.Path);
                    foreach (var file in files)
                    {
                        if (file.CreationTime + file.TimeToLive < _cleanupScheduler.Now.ToUniversalTime())
                        {
                            // We need to delete this item
                            var infoFileName = await file.GetInfoFileName();
                            if (this.Log().IsDebugEnabled)
                            {
                                this.Log().DebugFormat("Deleting [{0}] from the cache", infoFileName);
                            }
                            var infoFile = await StorageFile.GetFileFromPathAsync(infoFileName);
                            // The info file is deleted first; without it the entry is no longer
                            // listed.
                            await infoFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                            // TryGetItemAsync returns null instead of throwing when the data file
                            // is already gone.
                            var dataFile = await folder.TryGetItemAsync(file.UniqueId.ToString());
                            if (dataFile != null)
                            {
                                await dataFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                            }
                            // Drops the folder's cached list so later lookups stop returning the
                            // deleted entry.
                            _fileLists.Remove(await DirectoryHash(file.CacheKey));
                        }
                    }
                }
            }, _cleanupScheduler, _cleanupScheduler);
        }

        /// <summary>
        /// Maps a key to its folder path: the root path plus the 8-digit hash, so the empty key,
        /// which leaves the hash at its starting value, maps to &lt;root&gt;\811C9DC5. A null key
        /// throws in the hashing loop.
        /// </summary>
        private async Task<string> DirectoryHash(string uniqueName)
        {
            var root = await GetCacheRoot();
            return Path.Combine(root.Path, GetHashCode(uniqueName));
        }

        /// <summary>
        /// Creates the folder and any missing ancestors up to the cache root, working upward, and
        /// records the folder under folderName. For a DirectoryHash path, one level below the root,
        /// the loop makes exactly one pass.
        /// </summary>
        private async Task EnsureFolder(string folderName)
        {
            if (!_folderCache.ContainsKey(folderName))
            {
                var currentFolder = folderName;
                // The walk stops when it reaches the root path, so a path equal to the root
                // creates nothing.
                while (currentFolder != _cacheDirectory.Path)
                {
                    var parent = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(currentFolder));
                    var folder = await parent.CreateFolderAsync(Path.GetFileName(currentFolder), CreationCollisionOption.OpenIfExists);
                    _folderCache[folderName] = folder;
                    currentFolder = Path.GetDirectoryName(currentFolder);
                }
            }
        }

        private static string GetHashCode(string key)
        {
            // string.GetHashCode changes from one run to the next, so the folders are named by a
            // hash of the key's characters that stays the same (FNV-1a). "X8" pads to 8 hex
            // digits, e.g. 255 becomes "000000FF".
            var hash = 2166136261;
            foreach (var character in key)
            {
                // hash is a uint, so the product wraps modulo 2^32 in the default unchecked
                // context. Each UTF-16 character is mixed in, not each byte.
                hash = (hash ^ character) * 16777619;
            }
            return hash.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
