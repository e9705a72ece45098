/*
 * Wraps the Windows background downloader and uploader in Rx observables and groups the transfers
 * by a scope string. An item from Create calls back into Enqueue, which builds a status subject,
 * starts the request on the background scheduler with per-scope stats, adds the pair to the active
 * list and publishes the subject to that scope's observers. CreateRequest picks a download or an
 * upload, and its Finally calls Remove, so finished transfers leave the list. The active list and
 * the scope subjects are shared state, each guarded by a lock on the collection itself.
 * ObserveScope takes both locks, the scope subjects first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Contract.BackgroundTransfer;

namespace velneNex.Umbrella.Services.BackgroundTransfer
{
	/// <summary>
	/// Implements IBackgroundTransferService on top of Windows.Networking.BackgroundTransfer,
	/// keeping state in memory per instance.
	/// </summary>
	public class BackgroundTransferService : IBackgroundTransferService
	{
		/// <summary>
		/// One logger shared by every instance of the service.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(typeof(BackgroundTransferService));

		/// <summary>
		/// One stats object per scope, created lazily by GetInternalStats and shared by all
		/// transfers of that scope.
		/// </summary>
		private readonly SynchronizedDictionary<string, BackgroundTransferStats> _stats = new SynchronizedDictionary<string, BackgroundTransferStats>();
		/// <summary>
		/// Each active transfer as its status subject paired with the subscription that drives the
		/// request; Enqueue adds entries, and Cancel or Remove take them out.
		/// </summary>
		private readonly List<Tuple<BackgroundTransferItemStatusSubject, IDisposable>> _currentItemSubjects = new List<Tuple<BackgroundTransferItemStatusSubject, IDisposable>>();
		/// <summary>
		/// One subject per scope, created only when ObserveScope is first subscribed for that
		/// scope; Enqueue publishes only to scopes found here.
		/// </summary>
		private readonly IDictionary<string, ISubject<IBackgroundTransferItemStatusObservable>> _types = new Dictionary<string, ISubject<IBackgroundTransferItemStatusObservable>>();
		/// <summary>
		/// Scheduler on which ObserveScope subscriptions run.
		/// </summary>
		private readonly IScheduler _interactionScheduler;
		/// <summary>
		/// Scheduler for request start-up, stats and completion handling.
		/// </summary>
		private readonly IScheduler _backgroundWorkScheduler;
		
		/// <summary>
		/// Set only by the obsolete constructor; the one-argument GetStats throws while it is null.
		/// </summary>
		[Obsolete]
		private IScheduler _legacyDispactherSchedulerDoNotUse;

		/// <summary>
		/// Legacy constructor: both schedulers are the thread pool, and the dispatcher is kept only
		/// for the obsolete GetStats.
		/// </summary>
		[Obsolete("Use ctor with specific schedulers. WARNING: Then you MUST use GetStats() with IScheduler overload!")]
		public BackgroundTransferService(ISchedulers schedulers)
			: this(schedulers.ThreadPool, schedulers.ThreadPool)
		{
			_legacyDispactherSchedulerDoNotUse = schedulers.Dispatcher;
		}

		public BackgroundTransferService(IScheduler interactionScheduler, IScheduler backgroundWorkScheduler)
		{
			_interactionScheduler = interactionScheduler;
			_backgroundWorkScheduler = backgroundWorkScheduler;
		}

		public IBackgroundTransferItem Create(string scope, string uri)
		{
			return new BackgroundTransferItem(this, scope, uri);
		}

		/// <summary>
		/// Compiles the filter once per call, then filters a snapshot of the active list under its
		/// lock; pages are zero-based, so page 2 with perPage 10 skips 20 matches and returns up to
		/// 10.
		/// </summary>
		public IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(string scope, Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, int page, int perPage, IScheduler scheduler)
		{
			var comparer = equalityComparer.Compile();
			return AsyncValue.DeferredStart(
				() =>
				{
					lock (_currentItemSubjects)
					{
						return _currentItemSubjects
							.Select(s => s.Item1)
							.Where(i => scope.Equals(i.Item.Scope) && comparer(i.Item))
							.Skip(page * perPage)
							.Take(perPage)
							.ToArray();
					}
				},
				scheduler);
		}

		public IAsyncValue<bool> IsInQueue(string scope, Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler)
		{
			throw new NotSupportedException();
		}

		public IAsyncValue<IEnumerable<KeyValuePair<T, bool>>> AreInQueue<T>(string scope, IEnumerable<T> items, Func<T, Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory, IScheduler scheduler)
		{
			throw new NotSupportedException();
		}

		public IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count = 1)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Replays the scope's queued transfers to a new observer, then forwards transfers enqueued
		/// later through the scope subject.
		/// </summary>
		public IObservable<IBackgroundTransferItemStatusObservable> ObserveScope(string scope)
		{
			return Observable.Create<IBackgroundTransferItemStatusObservable>(observer =>
			{
				_log.InfoFormat("Register transfer scope : {0}", scope);

				// We use synchronization around the Subject to work around the inherit concurrency of ISubject<T>
				lock (_types)
				lock (_currentItemSubjects)
				{
					// Creating the subject here is what makes later Enqueue calls for this scope
					// publish anything.
					var types = _types.FindOrCreate(scope, () => new Subject<IBackgroundTransferItemStatusObservable>());

					// ToArray takes the snapshot before any observer callback runs, so the
					// callbacks do not iterate the live list.
					foreach (var queued in _currentItemSubjects.Select(tuple => tuple.Item1).Where(x => x.Item.Scope == scope).ToArray())
					{
						observer.OnNext(queued);
					}
					// Disposing the returned subscription detaches only this observer; the scope
					// subject stays in _types.
					return types.Subscribe(observer);
				}
			})
				.SubscribeOn(_interactionScheduler);
		}

        /// <summary>
        /// Runs on the given scheduler and completes with Unit after the query for current uploads
        /// returns.
        /// </summary>
        public IAsyncValue<Unit> Start(IScheduler scheduler)
        {
            return AsyncValue.FromTask(async () => {
                _log.Info("Start WebRequestBgTransferService");

                var current = await BackgroundUploader.GetCurrentUploadsAsync();

                return Unit.Default;
            }, scheduler);
        }

		/// <summary>
		/// The shared per-scope stats are cloned so that property-change notifications are raised
		/// on the caller's scheduler.
		/// </summary>
		public IBackgroundTransferStats GetStats(string scope, IScheduler notifyPropertyChangedScheduler)
		{
			return GetInternalStats(scope).CreateClone(notifyPropertyChangedScheduler);
		}

		[Obsolete("Instanciate service with specific schedulers, and use overload with Ischeduler.")]
		public IBackgroundTransferStats GetStats(string scope)
		{
			// Only the legacy constructor sets this field, so services built with explicit
			// schedulers always throw here.
			if(_legacyDispactherSchedulerDoNotUse == null)
			{
				throw new InvalidOperationException("You must specify dispatcher scheduler");
			}
			return GetStats(scope, _legacyDispactherSchedulerDoNotUse);
		}

		private BackgroundTransferStats GetInternalStats(string scope)
		{
			// FindOrCreate keeps exactly one stats object per scope; the 30-second TimeSpan is
			// passed to every new one.
			return _stats.FindOrCreate(scope, () => new BackgroundTransferStats(_backgroundWorkScheduler, TimeSpan.FromSeconds(30)));
		}

		/// <summary>
		/// Runs on the given scheduler when started: it stamps the item's dates, registers the
		/// transfer and returns its status subject as the observable of states.
		/// </summary>
		internal IAsyncValue<IObservable<BackgroundTransferState>> Enqueue(BackgroundTransferItem item, IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					// The subject carries the item, so FindSubject and the scope filters can match
					// it later.
					var subject = new BackgroundTransferItemStatusSubject(item, null);
					item.EnqueuedDate = DateTime.UtcNow;
					item.LastUpdateDate = DateTime.UtcNow;
					
					lock(_currentItemSubjects)
					{
						// The subscription counts the transfer in the stats at once, even if Cancel or
						// Remove come before the background scheduler starts it; it is added to the
						// list under the same lock so Cancel and Remove can find it, and the lock
						// keeps ObserveScope from snapshotting the list mid-insert.
						var subscription = Observable.Defer(() => CreateRequest(item))
							.SubscribeOn(_backgroundWorkScheduler)
							.UpdateStats(GetInternalStats(item.Scope))
							.Subscribe(subject);

						AddSubject(subject, subscription);
					}

					// If no one has observed this scope yet, the lookup gives no subject and
					// nothing is published.
					lock(_types)
					{
						var types = _types.GetValueOrDefault(item.Scope);
						
						types.Maybe(s => s.OnNext(subject));
					}

					return subject;
				},
				scheduler
			);
		}
        
		/// <summary>
		/// Builds the request on the background scheduler when the subscription in Enqueue starts;
		/// an item with upload content becomes an upload, and any other item becomes a download.
		/// </summary>
		private IObservable<BackgroundTransferState> CreateRequest(BackgroundTransferItem item)
		{
		    IBackgroundTransferBase transfer = null;

			if(item.UploadContent == null)
			{
				transfer = new BackgroundDownloader();
			}
			else
			{
				transfer = new BackgroundUploader();
			}
			
			// The scope becomes the transfer group.
			transfer.Group = item.Scope;

			// The request method is set only when the item has one.
			if(item.Method.HasValue())
			{
				transfer.Method = item.Method;
			}

			item.Headers.ForEach(h => transfer.SetRequestHeader(h.Key, h.Value));
			
		    // For uploads, the content's type is sent as the Content-Type header.
		    item.UploadContent.Maybe(p => transfer.SetRequestHeader("Content-Type", p.ContentType));

		    var upstream = item.UploadContent == null
				? ObserveDownload(item, transfer)
				: ObserveUpload(item, transfer);

			// Each state refreshes LastUpdateDate, and Finally removes the item on completion,
			// error or disposal.
			return upstream
				.Do(_ => item.LastUpdateDate = DateTime.UtcNow)
				.Finally(() => Remove(item));
		}
		

		/// <summary>
		/// Opens the upload content, stages it with BuildUpload, then relays progress as a
		/// fraction; for example, 512 of 2048 bytes sent gives 0.25.
		/// </summary>
		private IObservable<BackgroundTransferState> ObserveUpload(BackgroundTransferItem item, IBackgroundTransferBase request)
		{
			return item.UploadContent.GetStream(StreamMode.Read, _backgroundWorkScheduler)
				.SelectValue(stream => BuildUpload(request, stream, item))
				.SelectMany(upload => Observable.Create<BackgroundTransferState>(observer =>
				{
					if(upload.Status != AsyncStatus.Completed)
					{
						upload.Progress = (_, p) =>
							observer.OnNext(BackgroundTransferState.CreateUpload(p.Progress.BytesSent * 1.0 / p.Progress.TotalBytesToSend));

						// Completion is handled on the background scheduler rather than on the
						// callback's thread.
						upload.Completed = (p, s) =>
							_backgroundWorkScheduler.Schedule(() => ProcessUploadCompleted(item, observer, p));

						// Disposing the subscription, for example through Cancel, cancels the
						// running upload.
						return Disposable.Create(() => upload.Cancel());
					}
					else
					{
						// An operation that is already completed gets no handlers; it is processed
						// at once, and the scheduled work is returned as the disposable.
						return _backgroundWorkScheduler.Schedule(() => ProcessUploadCompleted(item, observer, upload));
					}
				}))
				.Do(
					_ => { },
					err => _log.ErrorFormat("Fail upload of {0} ({1}) : {2}", item.Id, item.Uri, err),
					() => _log.InfoFormat("Complete upload of {0} ({1})", item.Id, item.Uri));
		}

		/// <summary>
		/// On success, copies response stream 0 into the item's download content, truncating it
		/// first, then emits Complete and ends the sequence; error codes and exceptions go to
		/// OnError.
		/// </summary>
		private async Task ProcessUploadCompleted(BackgroundTransferItem item, IObserver<BackgroundTransferState> observer, IAsyncOperationWithProgress<UploadOperation, UploadOperation> p)
		{
			try
			{
				if (p.ErrorCode == null)
				{
					using (var content = await item.DownloadContent.GetStream(StreamMode.Truncate, _backgroundWorkScheduler).ToTask())
					{
						using (var result = p.GetResults().GetResultStreamAt(0).AsStreamForRead())
						{
							await result.CopyToAsync(content);
						}
					}
					observer.OnNext(BackgroundTransferState.CreateComplete(null));
					observer.OnCompleted();
				}
				else
				{
					observer.OnError(p.ErrorCode);
				}
			}
			catch(Exception e)
			{
				observer.OnError(e);
			}
		}

        /// <summary>
        /// Copies the source stream into a GUID-named temporary file in LocalFolder, reopens that
        /// file to create the upload and returns the started operation; the source stream is
        /// disposed when the method ends.
        /// </summary>
        private IAsyncValue<IAsyncOperationWithProgress<UploadOperation, UploadOperation>> BuildUpload(IBackgroundTransferBase request, Stream stream, BackgroundTransferItem item)
		{
			return AsyncValue.FromTask(async () =>
			{
				using (stream)
				{
					var uploader = (BackgroundUploader)request;

					// Create the destination for the request content
					var destinationFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(Guid.NewGuid().ToString() + ".tmp", CreationCollisionOption.GenerateUniqueName);

					using (var destinationStream = await destinationFile.OpenAsync(FileAccessMode.ReadWrite))
					using (var requestStream = destinationStream.AsStream())
					{
						// Copy request content to the destination stream
						await stream.CopyToAsync(requestStream);
					}

					// Open read stream for request
					using (var localContent = await destinationFile.OpenAsync(FileAccessMode.ReadWrite))
					{
						// Create transfer from this stream
						var upload = await uploader.CreateUploadFromStreamAsync(new Uri(item.Uri), localContent);

						// Launch request
						await destinationFile.DeleteAsync();

						return upload.StartAsync();
					}
				}
			}, _backgroundWorkScheduler);
		}

		/// <summary>
		/// Opens the download content once and disposes it at once, then starts the download into a
		/// temporary file.
		/// </summary>
		private IObservable<BackgroundTransferState> ObserveDownload(BackgroundTransferItem item, IBackgroundTransferBase request)
		{
			return item.DownloadContent.GetStream(StreamMode.ReadWrite, _backgroundWorkScheduler)
				.SelectValue(stream =>
				{
					stream.Dispose();
					return BuildDownload(request, item);
				})
				.SelectMany(download => Observable.Create<BackgroundTransferState>(observer =>
				{
					if(download.Status != AsyncStatus.Completed)
					{
						download.Progress = (_, p) =>
						{
							// TotalBytesToReceive is 0 while the size is unknown, so no ratio is
							// emitted then; 300 of 1200 bytes gives 0.25.
							if (p.Progress.TotalBytesToReceive > 0)
							{
								observer.OnNext(BackgroundTransferState.CreateDownload(null, p.Progress.BytesReceived * 1.0 / p.Progress.TotalBytesToReceive));
							}
						};

						download.Completed = (p, s) =>
							_backgroundWorkScheduler.Schedule(() => ProcessDownloadCompleted(item, observer, p));

						// Disposal cancels the download and logs the cancellation.
						return Disposable.Create(() =>
						{
							download.Cancel();
							_log.Info("Canceled download");
						});
					}
					else
					{
						return _backgroundWorkScheduler.Schedule(() => ProcessDownloadCompleted(item, observer, download));
					}
				}))
				.Do(
					_ => { },
					err => _log.ErrorFormat("Fail download of {0} ({1}) : {2}", item.Id, item.Uri, err),
					() => _log.InfoFormat("Complete download of {0} ({1})", item.Id, item.Uri));
		}
        
        /// <summary>
        /// The download is written to a new GUID-named temporary file in LocalFolder, and the
        /// started operation is returned.
        /// </summary>
        private IAsyncValue<IAsyncOperationWithProgress<DownloadOperation, DownloadOperation>> BuildDownload(IBackgroundTransferBase request, BackgroundTransferItem item)
		{
            return AsyncValue.FromTask(async () =>
            {
                var downloader = (BackgroundDownloader)request;

                // Create the destination for the download content
                var destinationFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(Guid.NewGuid().ToString() + ".tmp", CreationCollisionOption.GenerateUniqueName);
                
                // Launch wdownload
                var download = downloader.CreateDownload(new Uri(item.Uri), destinationFile);
                
                return download.StartAsync();
            }, _backgroundWorkScheduler);
		}

		/// <summary>
		/// A canceled operation emits Complete(1) and completes without copying. Otherwise the
		/// result is copied into the download content, the temporary result file is deleted,
		/// Complete(null) is emitted and the sequence ends.
		/// </summary>
		private async Task ProcessDownloadCompleted(
			BackgroundTransferItem item,
			IObserver<BackgroundTransferState> observer,
			IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> p
		)
		{
			try
			{
				if (p.ErrorCode == null)
				{
				    if (p.Status == AsyncStatus.Canceled)
				    {
				        observer.OnNext(BackgroundTransferState.CreateComplete(1));
				        observer.OnCompleted();
				    }
				    else
				    {
				        using (var content = await item.DownloadContent.GetStream(StreamMode.Truncate, _backgroundWorkScheduler).ToTask())
				        {
				            using (var result = p.GetResults()
				                .GetResultStreamAt(0)
				                .AsStreamForRead())
				            {
				                await result.CopyToAsync(content);
				            }
				        }
				        await p.GetResults().ResultFile.DeleteAsync();
				        
				        observer.OnNext(BackgroundTransferState.CreateComplete(null));
				        observer.OnCompleted();

				    }
				}
				else
				{
					observer.OnError(p.ErrorCode);
				}
			}
			catch(Exception e)
			{
				observer.OnError(e);
			}
		}
        		

		/// <summary>
		/// Removes the entry first and then disposes the subscription; that cancels the request,
		/// and the Remove later called by Finally finds nothing. Observers then get a
		/// CancelException. Unknown items are ignored.
		/// </summary>
		internal void Cancel(BackgroundTransferItem item)
		{
			var tuple = FindSubject(item);

			if(tuple != null)
			{
				RemoveSubject(tuple);

				tuple.Item2.Dispose();

				tuple.Item1.OnError(new CancelException());
                tuple.Item1.Dispose();

				item.LastUpdateDate = DateTime.UtcNow;
			}
		}
		
		/// <summary>
		/// Called from CreateRequest's Finally; no error reaches observers, and a second call for
		/// the same item does nothing.
		/// </summary>
		internal void Remove(BackgroundTransferItem item)
		{
			var tuple = FindSubject(item);

			if(tuple != null)
			{
				RemoveSubject(tuple);

				tuple.Item2.Dispose();
				tuple.Item1.Dispose();

				item.LastUpdateDate = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Enqueue calls this while already holding the same lock; C# locks are re-entrant, so this
		/// does not deadlock.
		/// </summary>
		private void AddSubject(BackgroundTransferItemStatusSubject subject, IDisposable subscription)
		{
			lock(_currentItemSubjects)
			{
				_currentItemSubjects.Add(new Tuple<BackgroundTransferItemStatusSubject, IDisposable>(subject, subscription));
			}
		}
		
		/// <summary>
		/// Matches by item Id and returns the first match, or null.
		/// </summary>
		private Tuple<BackgroundTransferItemStatusSubject, IDisposable> FindSubject(BackgroundTransferItem item)
		{
			lock(_currentItemSubjects)
			{
				return _currentItemSubjects.FirstOrDefault(tuple => tuple.Item1.Item.Id.Equals(item.Id));
			}
		}

		private void RemoveSubject(Tuple<BackgroundTransferItemStatusSubject, IDisposable> tuple)
		{
			lock(_currentItemSubjects)
			{
				_currentItemSubjects.Remove(tuple);
			}
		}
	}
}
