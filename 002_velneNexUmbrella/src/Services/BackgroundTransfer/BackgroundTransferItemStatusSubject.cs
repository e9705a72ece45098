/*
 * Wraps a replay subject that takes a transfer item's states and also serves them to subscribers,
 * tagged with the item. Observer calls and subscriptions are forwarded to that subject. Disposal
 * releases it whether Dispose is called directly or from the finalizer.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract.BackgroundTransfer;
using System;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Services.BackgroundTransfer
{
  public class BackgroundTransferItemStatusSubject : IBackgroundTransferItemStatusObservable,
                                                     ISubject<BackgroundTransferState>,
                                                     IDisposable
  {
    private ReplaySubject<BackgroundTransferState> _subject;

    public BackgroundTransferItemStatusSubject(IBackgroundTransferItem item, ReplaySubject<BackgroundTransferState> source = null)
    {
      Item = item;
      // With no subject supplied, a buffer of one replays only the latest state: after three
      // states are pushed, a new subscriber receives just the third.
      _subject = source ?? new ReplaySubject<BackgroundTransferState>(1);
    }

    ~BackgroundTransferItemStatusSubject()
    {
      Dispose();
    }

    public IBackgroundTransferItem Item { get; private set; }

    public void OnNext(BackgroundTransferState value)
    {
      _subject.OnNext(value);
    }

    public void OnError(Exception exception)
    {
      _subject.OnError(exception);
    }

    public void OnCompleted()
    {
      _subject.OnCompleted();
    }

    public IDisposable Subscribe(IObserver<BackgroundTransferState> observer)
    {
      return _subject.Subscribe(observer);
    }

    public void Dispose()
    {
      // Stops the finalizer from calling Dispose again after an explicit dispose; the field is
      // then cleared once the subject is released.
      GC.SuppressFinalize(this);

      _subject.Maybe(s => s.Dispose());
      _subject = null;
    }
  }
}
