using System.ComponentModel;

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	/// <summary>
	/// The transfers of a scope: how many run, and how many ended since the scope was last idle.
	/// </summary>
	public interface IBackgroundTransferStats : INotifyPropertyChanged
	{
		int Running { get; }

		int Completed { get; }

		int Failed { get; }
	}
}
