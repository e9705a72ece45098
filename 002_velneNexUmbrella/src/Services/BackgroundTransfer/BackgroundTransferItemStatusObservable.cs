/*
 * Pairs a transfer item with a status stream created elsewhere, so subscribers also know which
 * item the states belong to.
 */
using System;
using velneNex.Umbrella.Services.Contract.BackgroundTransfer;

namespace velneNex.Umbrella.Services.BackgroundTransfer
{
  public class BackgroundTransferItemStatusObservable : IBackgroundTransferItemStatusObservable
  {
    private readonly IObservable<BackgroundTransferState> _source;

    public BackgroundTransferItemStatusObservable(IBackgroundTransferItem item, IObservable<BackgroundTransferState> source)
    {
      _source = source;
      Item = item;
    }

    public IBackgroundTransferItem Item { get; private set; }

    public IDisposable Subscribe(IObserver<BackgroundTransferState> observer)
    {
      // Observers go straight to the source, so replay and completion follow whatever that source
      // does.
      return _source.Subscribe(observer);
    }
  }
}
