using System;
using System.Reactive;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// The view of a view model, as the view model sees it.
	/// </summary>
	public interface IView
	{
		IScheduler Dispatcher { get; }

		IObservable<Unit> Loaded { get; }

		IObservable<Unit> Unloaded { get; }

		IObservable<Unit> GetLoadedForElementName(string name);

		IObservable<Unit> GetUnLoadedForElementName(string name);
	}
}
