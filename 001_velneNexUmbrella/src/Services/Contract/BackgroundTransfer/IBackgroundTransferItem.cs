/*
 * Contract of one transfer request: its target, headers and extra data, the streams to upload or
 * download, and the Enqueue, Cancel and Remove operations, each taking a scheduler and returning
 * an async value.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	/// <summary>
	/// One transfer request: a download, or an upload when it has upload content.
	/// </summary>
	public interface IBackgroundTransferItem
	{
		string Id { get; }
		string Uri { get; }
		string Scope { get; set; }
		DateTime? EnqueuedDate { get; }
		DateTime? LastUpdateDate { get; }
		string Method { get; set; }
		IDictionary<string, string> ExtraData { get; }
		TransferPreference TransferPreference { get; set; }
		IDictionary<string, string> Headers { get; }
		IStreamProvider UploadContent { get; set; }
		IStreamProvider DownloadContent { get; set; }

		/// <summary>
		/// The async value's result is the sequence of this item's transfer states.
		/// </summary>
		IAsyncValue<IObservable<BackgroundTransferState>> Enqueue(IScheduler scheduler);

		IAsyncValue<Unit> Cancel(IScheduler scheduler);

		IAsyncValue<Unit> Remove(IScheduler scheduler);

		void MoveDownloadedFile(string destinationFilename);
	}
}
