/*
 * Holds one transfer request's settings and hands its enqueue, cancel and remove actions to the
 * owning service, logging each one. The constructor sets a fresh id, the address, a GET method, a
 * memory-backed download target and empty header and extra-data maps. Callers change these before
 * calling the action methods.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Contract.BackgroundTransfer;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Services.BackgroundTransfer
{
  internal class BackgroundTransferItem : IBackgroundTransferItem
  {
    /// <summary>
    /// Owning service that does the real enqueue, cancel and remove work; each action method passes
    /// this item to it.
    /// </summary>
    private readonly BackgroundTransferService _service;

    public BackgroundTransferItem(BackgroundTransferService service, string scope, string uri)
    {
      _service = service;

      Scope = scope;
      Uri = uri;
      Method = "GET";
      DownloadContent = new MemoryStreamProvider();
      // A new GUID string for each instance, so two items for the same address still get different
      // ids.
      Id = Guid.NewGuid().ToString();
      Headers = new Dictionary<string, string>();
      ExtraData = new Dictionary<string, string>();
    }

    public string Id { get; private set; }
    public string Uri { get; private set; }
    public string Scope { get; set; }
    /// <summary>
    /// Null until set; the internal setters keep both dates writable only inside this assembly.
    /// </summary>
    public DateTime? EnqueuedDate { get; internal set; }
    public DateTime? LastUpdateDate { get; internal set; }
    public string Method { get; set; }
    public IDictionary<string, string> ExtraData { get; private set; }
    public TransferPreference TransferPreference { get; set; }
    public IDictionary<string, string> Headers { get; private set; }
    public IStreamProvider UploadContent { get; set; }
    public IStreamProvider DownloadContent { get; set; }

    public IAsyncValue<IObservable<BackgroundTransferState>> Enqueue(IScheduler scheduler)
    {
      // The empty first callback passes states through unchanged; the other two only log a failure
      // on error and a success on completion.
      return _service.Enqueue(this, scheduler)
                     .Do(_ => { },
                         err =>
                         {
                           _log.Error("Fail to enqueue", err);
                         },
                         () =>
                         {
                           _log.InfoFormat("Successfully enqueued {0} ({1})", Id, Uri);
                         })
                     .AsAsyncValue();
    }

    public IAsyncValue<Unit> Cancel(IScheduler scheduler)
    {
      // The work goes in as a delegate together with the scheduler instead of running inline; it
      // logs, asks the service to cancel this item and yields Unit.Default because there is no
      // result.
      return AsyncValue
                 .DeferredStart(
                     () =>
                     {
                       _log.InfoFormat("Cancel {0} ({1})", Id, Uri);
                       _service.Cancel(this);
                       return Unit.Default;
                     }, scheduler);
    }

    public IAsyncValue<Unit> Remove(IScheduler scheduler)
    {
      // Built the same way as Cancel, but the delegate asks the service to remove this item.
      return AsyncValue
                 .DeferredStart(
                     () =>
                     {
                       _log.InfoFormat("Remove {0} ({1})", Id, Uri);
                       _service.Remove(this);
                       return Unit.Default;
                     }, scheduler);
    }

    internal bool HasUploadContent
    {
      // The constructor leaves UploadContent null, so a newly built item reports false.
      get { return UploadContent != null; }
    }

    public void MoveDownloadedFile(string destinationFilename)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// One logger, named after this type, shared by all items.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(typeof(BackgroundTransferItem));
  }
}
