/*
 * Caches byte streams in isolated storage, with two files per entry inside a directory named by an
 * eight-digit hex hash of the key: a data file named by a GUID, and a GUID.info2 header holding
 * the key, creation time, time to live and metadata. WriteStream and GetStream find entries
 * through GetCacheEntry, which keeps an in-memory listing of parsed headers per directory and
 * rebuilds it whenever a write, removal or deletion drops it. One ReaderWriterLockSlim lets
 * GetStream calls overlap, while writes, removals, clearing and expiry deletions each hold it
 * alone. Expired entries leave only through scavenging, which walks the 256 two-hex-digit
 * directory prefixes and deletes each header whose lifetime has passed, together with its data
 * file. The ICacheService members wrap these calls as deferred work on the supplied scheduler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Contract.Persistence;
using velneNex.Umbrella.Services.Diagnostics;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Web.Cache
{
    /// <summary>
    /// Simple cross platform storage-backed cache based on IsolatedStorage.
    /// Custom expiration scheduler and cleanup can be specified.
    /// 
    /// This version stores files in hashed directories.
    /// </summary>
    public class HashedIsoStoreCache : ICacheService
    {
        /// <summary>
        /// Static and shared by all instances; CacheFile logs through it as well.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Supplies the clock for creation and expiry times, and the scheduler that runs deferred
        /// ICacheService work and scavenging steps.
        /// </summary>
        private readonly IScheduler _cleanupScheduler;
        private readonly string _cacheDirectoryName;
        private readonly string _cacheDirectoryPrefix;
        private readonly string _clearCacheDirectoryPrefix;

        private IIsolatedStorageService _isoStore;
        /// <summary>
        /// GetStream takes the read lock; WriteStream, Remove, ClearCache and each DeleteCacheEntry
        /// take the write lock. A default ReaderWriterLockSlim does not allow recursion, so none of
        /// these may call another while holding it.
        /// </summary>
        private ReaderWriterLockSlim _syncLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps a hashed directory name to the headers parsed from its .info2 files. A missing
        /// entry makes the next GetCacheEntry rescan that directory.
        /// </summary>
        private SynchronizedDictionary<string, CacheFile[]> _fileLists = new SynchronizedDictionary<string, CacheFile[]>();
        /// <summary>
        /// Used as a set of folders that EnsureFolder has confirmed or created; the values are
        /// always null.
        /// </summary>
        private SynchronizedDictionary<string, object> _directoryExists = new SynchronizedDictionary<string, object>();

        /// <summary>
        /// Construct a HashIso Cache
        /// </summary>
        /// <param name="cleanupScheduler">The rate and method used to cleanup the cache of expired entries.</param>
        /// <param name="scavengingEnabled">If true, the cache will periodically remove expired entries in the background using the Scheduler.</param>
        public HashedIsoStoreCache(IIsolatedStorageService isoStorage, IScheduler cleanupScheduler, bool scavengingEnabled = true, string cacheDirectoryName = null)
        {
            _cleanupScheduler = cleanupScheduler;
            _isoStore = isoStorage;

            // With these values the hashed directories sit at the store root, DirectoryHash
            // returns the bare hash, and ClearCache's "*" pattern lists every root directory.
            _cacheDirectoryName = "";
            _cacheDirectoryPrefix = "";
            _clearCacheDirectoryPrefix = "*";

            // Schedule with a TimeSpan runs one scavenging pass 20 seconds after construction; its
            // outcome is only logged.
            if (scavengingEnabled)
            {
                _cleanupScheduler.Schedule(
                    TimeSpan.FromSeconds(20),
                    () =>
                        ScavengeEntries()
                        .Subscribe(
                            _ => this.Log().Info("Scavenging done."),
                            e => this.Log().Error("Scavenging failed", e)));
            }
        }

        public IAsyncValue<Unit> ScavengeEntries()
        {
            // Records the root folder as known. With an empty name the creation loop in
            // EnsureFolder does not run.
            EnsureFolder(_cacheDirectoryName);
            // Each index is formatted as two uppercase hex digits, so 10 becomes "0A*", which
            // matches the first two characters of the X8 names from GetHashCode. Ordering by fresh
            // GUIDs shuffles the 256 prefixes on every call, and the passes are joined with
            // Concat.
            return Enumerable.Range(0, 256)
                .OrderBy(_ => Guid.NewGuid())
                .Select(index => ClearItems("{0:X2}*".InvariantCultureFormat(index)))
                .Concat()
                .ToArray()
                .SelectValueUnit();
        }

        /// <summary>
        /// Removes all the entries from the cache.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                _syncLock.EnterWriteLock();
                // Emptying both caches makes later lookups rescan directories and check again that
                // they exist.
                _fileLists.Clear();
                _directoryExists.Clear();
                // Deletes every file, headers and data alike, in every root directory, but leaves
                // the directories in place. With an empty prefix the StartsWith filter passes
                // every path.
                _isoStore.GetDirectoryNames(_clearCacheDirectoryPrefix).Select(dir => new { dir = dir, fullDirPath = Path.Combine(_cacheDirectoryPrefix, dir) }).SelectMany(a => _isoStore.GetFileNames(Path.Combine(a.fullDirPath, "*")), (a, file) => new { a = a, file = file }).Select(a => new { a = a, fullPath = Path.Combine(a.a.fullDirPath, a.file) }).Where(a => a.fullPath.StartsWith(_cacheDirectoryPrefix)).Select(a => a.fullPath).ForEach(_isoStore.DeleteFile);
            }
            finally
            {
                _syncLock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Retrieves an item from the cache.
        /// </summary>
        /// <param name="key">the cache key for the item</param>
        public CacheItem<Stream> GetStream(string key)
        {
            using (Performance.Measure("Hashed_isoStoreCache.GetStream"))
            {
                try
                {
                    using (Performance.Measure("Hashed_isoStoreCache.GetStream.AcquireLock"))
                    {
                        // The lock is entered inside the timing block, so that measurement covers
                        // the wait.
                        _syncLock.EnterReadLock();
                    }

                    var directory = DirectoryHash(key);
                    // Expiry is not checked here. An entry past its time to live is still returned
                    // until a scavenging pass deletes it.
                    var cacheFile = GetCacheEntry(key, directory);
                    if (cacheFile != null && cacheFile != default(CacheFile))
                    {

                        // The data file sits in the same hashed directory and is named by the
                        // entry's GUID.
                        using (var stream = _isoStore.OpenFile(directory + Path.DirectorySeparatorChar + cacheFile.UniqueId, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The whole file is read into memory, so the storage file is closed
                            // before returning and the caller gets a MemoryStream over the copy.
                            var buffer = new byte[stream.Length];
                            stream.ReadExactly(buffer, 0, (int)stream.Length);


                            return new CacheItem<Stream>(key, cacheFile.CreationTime, new MemoryStream(buffer), cacheFile.Metadata);
                        }
                    }

                    // A null result means the key is not cached.
                    return null;
                }
                catch (Exception e)
                {
                    // Failures are logged and rethrown; the finally block releases the read lock
                    // in either case.
                    _log.DebugFormat(e);
                    throw;
                }
                finally
                {
                    _syncLock.ExitReadLock();
                }

            }
        }

        IAsyncValue<CacheItem<Stream>> ICacheService.GetStream(string key)
        {
            // A miss (null) becomes a completion with no value and a hit becomes a single value.
            // The read is deferred onto the cleanup scheduler.
            return AsyncValue.DeferredStart(
                () => GetStream(key).SelectOrDefault(Notification.CreateOnNext, Notification.CreateOnCompleted<CacheItem<Stream>>()),
                _cleanupScheduler);
        }

        IAsyncValue<Unit> ICacheService.AddStreamAsync(string key, Stream stream, TimeSpan timeToLive, CacheMetadata[] metadata)
        {
            // The stream is captured and only read when the deferred write runs, starting from its
            // position at that moment.
            return AsyncValue.DeferredStart(() => WriteStream(key, stream, timeToLive, metadata), _cleanupScheduler);
        }

        IAsyncValue<CacheItem<TResult>> ICacheService.GetItem<TResult>(string key)
        {
            // Only streams are stored; typed items are rejected.
            throw new NotSupportedException();
        }

        IAsyncValue<Unit> ICacheService.AddItemAsync<T>(string key, T item, TimeSpan timeToLive, CacheMetadata[] metadata)
        {
            throw new NotSupportedException();
        }

        IAsyncValue<Unit> ICacheService.RemoveItemAsync(string key)
        {
            return AsyncValue.DeferredStart(() => Remove(key), _cleanupScheduler);
        }

        IAsyncValue<Unit> ICacheService.ClearAsync()
        {
            return AsyncValue.DeferredStart(ClearCache, _cleanupScheduler);
        }

        IAsyncValue<Unit> ICacheService.Scavenge()
        {
            // Returns the scavenging pass directly instead of wrapping it in another deferred
            // step.
            return ScavengeEntries();
        }

        public void Remove(string key)
        {
            var directory = DirectoryHash(key);
            try
            {
                _syncLock.EnterWriteLock();
                // For a key that is not cached, cacheFile is null, so the next statement throws.
                // The catch below logs that error, and Remove does not throw.
                var cacheFile = GetCacheEntry(key, directory);
                this.Log().DebugFormat("Removing [{0}] from the cache", key);

                _isoStore.DeleteFile(cacheFile.InfoFileName);
                // The data file lies beside the header and is named by the GUID.
                _isoStore.DeleteFile(Path.Combine(Path.GetDirectoryName(cacheFile.InfoFileName), cacheFile.UniqueId.ToString()));
                // Drops the directory's listing so the next lookup rescans it without this entry.
                _fileLists.Remove(DirectoryHash(cacheFile.CacheKey));
            }
            catch (Exception e)
            {
                // Unlike GetStream and WriteStream, failures here are logged and not rethrown.
                this.Log().Error("Failed to remove [{0}] from the cache.".InvariantCultureFormat(key), e);
            }
            finally
            {
                _syncLock.ExitWriteLock();
            }
        }

        private CacheFile GetCacheEntry(string key, string directory)
        {
            CacheFile[] cacheFiles = null;
            // The first delegate takes the cached listing and reports whether one was found. The
            // second builds the listing from disk when none was found and stores it. Both run
            // inside _fileLists.Lock.Write.
            _fileLists.Lock.Write(
                d =>
                {
                    return (cacheFiles = d.GetValueOrDefault(directory)) != null;
                },
                d =>
                {
                    EnsureFolder(directory);
                    // Every file is listed, but only .info2 headers are kept.
                    var files = _isoStore.GetFileNames(Path.Combine(directory, "*.*"));
                    cacheFiles = files
                        .Where(fileName => fileName.EndsWith(".info2", StringComparison.OrdinalIgnoreCase))
                        .Select(fileName => new CacheFile(_isoStore, directory + Path.DirectorySeparatorChar + fileName))
                        .Where(cf => cf.UniqueId != Guid.Empty)
                        .ToArray();
                    d[directory] = cacheFiles;
                }
            );
            // Several keys can hash to the same directory, so the key itself is compared with
            // ordinal ==. The result is null when nothing matches.
            return cacheFiles.FirstOrDefault(f => f.CacheKey == key);
        }


        /// <summary>
        /// Stores an item to the cache.
        /// </summary>
        /// <param name="key">the cache key for the item</param>
        /// <param name="stream">the content to be cached</param>
        /// <param name="timeToLive">how long to maintain the item in the cache.</param>
        public void WriteStream(string key, Stream stream, TimeSpan timeToLive, CacheMetadata[] metadata = null)
        {
            using (Performance.Measure("Hashed_isoStoreCache.WriteStream"))
            {
                try
                {
                    using (Performance.Measure("Hashed_isoStoreCache.WriteStream.AcquireLock"))
                    {
                        // As in GetStream, the timing covers the wait. The write lock also shuts
                        // out readers until the entry is complete.
                        _syncLock.EnterWriteLock();
                    }

                    var directory = DirectoryHash(key);
                    var cacheFile = GetCacheEntry(key, directory);

                    bool isNew = false;
                    if (cacheFile == null)
                    {
                        // For a new entry, one GUID names both files, and the creation time comes
                        // from the scheduler's clock in UTC.
                        var newGuid = Guid.NewGuid();
                        cacheFile = new CacheFile(_isoStore, GetInfoFilename(key, newGuid.ToString()))
                        {
                            UniqueId = newGuid,
                            CacheKey = key,
                            CreationTime = _cleanupScheduler.Now.ToUniversalTime(),
                            TimeToLive = timeToLive,
                            Metadata = metadata
                        };
                        isNew = true;
                    }
                    else
                    {
                        // An existing entry's cached header object is updated in place, so the
                        // cached listing stays valid. Its time comes from the system clock, which
                        // restarts its lifetime.
                        cacheFile.CreationTime = DateTime.UtcNow;
                        cacheFile.TimeToLive = timeToLive;
                        cacheFile.Metadata = metadata;
                    }

                    var filePath = Path.Combine(directory, cacheFile.UniqueId.ToString());
                    EnsureFolder(directory);

                    // Up to three attempts, 50 ms apart. The filter lets the third
                    // IsolatedStorageException reach the outer catch, which logs and rethrows it.
                    // FileMode.Create truncates earlier data, and break leaves only after using
                    // has disposed the file.
                    for (var i = 0; i < 3; i++)
                    {
                        try
                        {
                            using (var outputStream = _isoStore.OpenFile(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                stream.CopyTo(outputStream);
                                break;
                            }
                        }
                        catch (IsolatedStorageException e) when (i < 2)
                        {
                            _log.DebugFormat(e);
                            Thread.Sleep(50);
                        }
                    }

                    // The header is saved after the data file. A new entry's listing is dropped so
                    // the next GetCacheEntry rescans and finds the new .info2 file.
                    _fileLists.Lock.Write(d =>
                    {
                        if (isNew)
                        {
                            d.Remove(directory);
                        }
                        cacheFile.Save();
                    });
                }
                catch (Exception e)
                {
                    _log.DebugFormat(e);
                    throw;
                }
                finally
                {
                    _syncLock.ExitWriteLock();
                }
            }
        }


        /// <summary>
        /// For example, key "a" yields the directory "E40C292C" joined with the GUID plus ".info2".
        /// </summary>
        private string GetInfoFilename(string cacheKey, string uniqueId)
        {
            return Path.Combine(DirectoryHash(cacheKey), uniqueId + ".info2");
        }

        /// <summary>
        /// The prefix is a directory-name pattern such as "3F*". The selector, when given, marks
        /// items to delete whatever their expiry; scavenging passes none.
        /// </summary>
        private IAsyncValue<Unit> ClearItems(string prefix, Func<CacheItem<Unit>, bool> selector = null)
        {
            // Lists matching directories on the scheduler, then collects their header paths, then
            // deletes entries one by one.
            return
                AsyncValue
                .DeferredStart(
                    () =>
                        Performance.Measure(
                            "ClearItems.GetDirectoryNames",
                            () =>
                                _isoStore.GetDirectoryNames(
                                    Path.Combine(_cacheDirectoryPrefix, prefix))),
                    _cleanupScheduler)
                .SelectValue(
                    n => GetFilesForFolders(n))
                .SelectValue(f => RemoveFiles(f, selector));
        }

        private IAsyncValue<Unit> RemoveFiles(string[] files, Func<CacheItem<Unit>, bool> selector)
        {
            // Each header gets its own deferred DeleteCacheEntry step, joined with Concat. Each
            // step takes and releases the write lock separately, so readers can get in between
            // deletions.
            return files.Select(f => AsyncValue
                                        .DeferredStart(() => Performance.Measure("HashedIsoStore.DeleteCacheEntry", () => DeleteCacheEntry(f, selector)),
                                            _cleanupScheduler))
                .Concat()                    
                .ToArray()
                .SelectValueUnit();
        }

        private IAsyncValue<string[]> GetFilesForFolders(string[] directories)
        {
            // Lists the .info2 files in each directory as full paths and flattens them into one
            // array.
            var files = directories
                .Select(directory => AsyncValue.DeferredStart(() => Performance.Measure("HashedIsoStore.GetFilesForFolders", () => _isoStore.GetFileNames(Path.Combine(_cacheDirectoryPrefix, directory, "*.info2")).Select(file => Path.Combine(Path.Combine(_cacheDirectoryPrefix, directory), file)).ToArray()), _cleanupScheduler))
                .Concat()
                .SelectMany(a => a);
            return files.ToArray().AsAsyncValue();
        } 


        private void DeleteCacheEntry(string file, Func<CacheItem<Unit>, bool> selector)
        {
            try
            {
                // Without a selector, only expiry decides.
                selector = selector ?? (u => false);
                _syncLock.EnterWriteLock();
                // The header is parsed fresh from disk, not taken from the cached listing.
                var cacheFile = new CacheFile(_isoStore, file);
                var item = new CacheItem<Unit>(cacheFile.CacheKey, cacheFile.CreationTime, Unit.Default, cacheFile.Metadata);
                // An entry expires when its creation time plus time to live is strictly before the
                // scheduler's current UTC time. One created at 10:00 with one hour survives a pass
                // at 11:00 and is deleted at 11:00:01. An unreadable header keeps the default
                // creation time and zero lifetime, so it counts as expired.
                if (selector(item) ||
                    cacheFile.CreationTime + cacheFile.TimeToLive < _cleanupScheduler.Now.ToUniversalTime())
                {
                    this.Log().DebugFormat("Deleting [{0}] from the cache", file);

                    _isoStore.DeleteFile(file);
                    _isoStore.DeleteFile(Path.Combine(Path.GetDirectoryName(file), cacheFile.UniqueId.ToString()));
                    // Drops the listing, as Remove does, so lookups rescan.
                    _fileLists.Remove(DirectoryHash(cacheFile.CacheKey));
                }
            }
            catch (Exception e)
            {
                // Errors are caught per file, so one bad entry does not end the rest of the pass.
                this.Log().Error("Failed to delete [{0}] from the cache.".InvariantCultureFormat(file), e);
            }
            finally
            {
                _syncLock.ExitWriteLock();
            }
        }

        private string DirectoryHash(string uniqueName)
        {
            // With an empty prefix this is the bare hash; for example, "a" gives "E40C292C".
            return Path.Combine(_cacheDirectoryPrefix, GetHashCode(uniqueName));
        }


        private void EnsureFolder(string folderName)
        {
            // Folders already recorded skip all storage calls. Otherwise, if the folder is absent,
            // it and each parent up to the root are created unless recorded; GetDirectoryName
            // returns "" for a one-level name, which ends the loop. Only folderName itself is then
            // recorded.
            _directoryExists.Lock.Write(a => a.ContainsKey(folderName), a =>
            {
                if (!_isoStore.DirectoryExists(folderName))
                {
                    for (var path = folderName; path != ""; path = Path.GetDirectoryName(path))
                    {
                        if (!a.ContainsKey(path))
                        {

                            _isoStore.CreateDirectory(path);
                        }
                    }
                }
                a[folderName] = null;
            });
        }

        private static string GetHashCode(string key)
        {
            // string.GetHashCode changes from one run to the next, so the folders are named by a
            // hash of the key's characters that stays the same (FNV-1a).
            var hash = 2166136261;
            // Each UTF-16 char is xor'd as a whole 16-bit value, not byte by byte, and uint
            // arithmetic wraps modulo 2^32. For "a" (0x61): 0x811C9DC5 ^ 0x61 = 0x811C9DA4, and
            // multiplying by 16777619 gives 0xE40C292C.
            foreach (var character in key)
            {
                hash = (hash ^ character) * 16777619;
            }
            // X8 always gives eight uppercase hex digits, the form the "{0:X2}*" scavenging
            // prefixes match. An empty key gives "811C9DC5".
            return hash.ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The header of one entry, stored as GUID.info2. It is read on construction when the file
        /// exists and written by Save.
        /// </summary>
        public class CacheFile
        {
            private IIsolatedStorageService _isoStore;

            /// <summary>
            /// If the file does not exist, the loop never runs and every property keeps its
            /// default; WriteStream then fills them through an object initializer.
            /// </summary>
            public CacheFile(IIsolatedStorageService isoStore, string infoFileName)
            {
                if (isoStore == null)
                    throw new ArgumentNullException("isoStore");

                _isoStore = isoStore;
                InfoFileName = infoFileName;

                // Up to three tries while the file exists. An IsolatedStorageException waits 50 ms
                // and retries; any other exception, such as from short or malformed content, stops
                // at once.
                for (int i = 0; i < 3 && isoStore.FileExists(infoFileName); i++)
                {
                    try
                    {
                        using (var stream = _isoStore.OpenFile(infoFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            if (stream.Length == 0)
                            {
                                // An empty file leaves UniqueId as Guid.Empty, which GetCacheEntry
                                // filters out.
                                _log.DebugFormat("WARNING: File "+infoFileName+" length is zero.");
                                break;
                            }
                            using (var reader = new BinaryReader(stream))
                            {
                                short version = reader.ReadInt16();
                                switch (version)
                                {
                                    case 1:
                                        ReadVersion1(reader);
                                        break;

                                    case 2:
                                        ReadVersion2(reader);
                                        break;

                                    default:
                                        // With an unknown version the fields stay at their
                                        // defaults, but UniqueId is still set below.
                                        _log.WarnFormat("CacheFile Version {0} is not supported", version);
                                        break;
                                }
                                // The part of the file name before the first '_' must parse as a
                                // GUID; otherwise the FormatException ends reading and UniqueId
                                // stays empty.
                                UniqueId = new Guid(Path.GetFileNameWithoutExtension(infoFileName).Split('_')[0]);
                                break;
                            }
                        }
                    }
                    catch (IsolatedStorageException e)
                    {
                        _log.DebugFormat(e);
                        Thread.Sleep(50);
                    }
                    catch (Exception e)
                    {
                        _log.DebugFormat(e);
                        break;
                    }
                }
            }

            private void ReadVersion1(BinaryReader reader)
            {
                CacheKey = reader.ReadString();
                CreationTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                TimeToLive = new TimeSpan(reader.ReadInt64());
                // Version 1 headers carry no metadata, so Metadata becomes an empty array.
                Metadata = new CacheMetadata[0];
            }

            private void ReadVersion2(BinaryReader reader)
            {
                CacheKey = reader.ReadString();
                CreationTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                TimeToLive = new TimeSpan(reader.ReadInt64());
                // A count followed by that many key/value string pairs. C# evaluates arguments
                // left to right, so the key is read first, matching Save. A negative count makes
                // Enumerable.Range throw, which ends the constructor's loop.
                var count = reader.ReadInt32();

                Metadata = Enumerable.Range(1, count).Select(_ => new CacheMetadata(reader.ReadString(), reader.ReadString())).ToArray();
            }

            public void Save()
            {
                // Rewrites the whole header, always as version 2, so a version-1 header is
                // upgraded whenever its entry is written again.
                for (var i = 0; i < 3; i++)
                {
                    try
                    {
                        using (var outputStream = _isoStore.OpenFile(InfoFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (var infoWriter = new BinaryWriter(outputStream, Encoding.UTF8))
                            {
                                // Upgrade to version 2
                                infoWriter.Write((short)2);
                                infoWriter.Write(CacheKey);
                                // DateTimeOffset.Ticks are clock ticks at its own offset, and
                                // readers treat them as UTC. That holds for the zero-offset times
                                // WriteStream assigns.
                                infoWriter.Write(CreationTime.Ticks);
                                infoWriter.Write(TimeToLive.Ticks);
                                // Safe() is used both for the count and for the pairs, so the two
                                // agree.
                                infoWriter.Write(Metadata.Safe().Count());

                                foreach (var kvp in Metadata.Safe())
                                {
                                    infoWriter.Write(kvp.Key);
                                    infoWriter.Write(kvp.Value);
                                }

                            }
                            break;
                        }
                    }
                    catch (IsolatedStorageException e)
                    {
                        // After three IsolatedStorageExceptions the loop ends without writing and
                        // without throwing; other exceptions propagate.
                        _log.DebugFormat(e);
                        Thread.Sleep(50);
                    }
                }
            }

            /// <summary>
            /// Set only by the constructor.
            /// </summary>
            public string InfoFileName { get; private set; }

            /// <summary>
            /// Names both the data file and the header file.
            /// </summary>
            public Guid UniqueId { get; set; }
            public string CacheKey { get; set; }
            /// <summary>
            /// Read back as a UTC DateTime.
            /// </summary>
            public DateTimeOffset CreationTime { get; set; }
            public TimeSpan TimeToLive { get; set; }
            public CacheMetadata[] Metadata { get; set; }

        }

    }
}
