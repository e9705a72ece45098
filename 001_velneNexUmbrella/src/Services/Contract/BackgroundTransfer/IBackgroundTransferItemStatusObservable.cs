using System;

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	/// <summary>
	/// The states of a transfer item.
	/// </summary>
	public interface IBackgroundTransferItemStatusObservable : IObservable<BackgroundTransferState>
	{
		IBackgroundTransferItem Item { get; }
	}
}
