using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Services.Input
{
	/// <summary>
	/// Hands each back press to the first registered handler, by priority, that can handle it.
	/// </summary>
	public interface IBackButtonManager : IDisposable
	{
		IDisposable RegisterHandler(BackButtonHandlerPriority priority, IObservable<bool> getAndObserveCanHandle, ActionAsync handle, IScheduler dispatcher);
	}
}
