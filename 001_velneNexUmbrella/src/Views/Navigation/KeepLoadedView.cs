using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Views.Navigation
{
	/// <summary>
	/// Light implementation of a light view that is always loaded.
	/// </summary>
	public class KeepLoadedView : IView
	{
		public IScheduler Dispatcher { get; private set; }

		public KeepLoadedView(IScheduler dispatcher)
		{
			Dispatcher = dispatcher;
		}

		public IObservable<Unit> Loaded
		{
			// StartWith gives each new subscriber an immediate load signal, and Never keeps the
			// stream open afterwards.
			get { return Observable.Never<Unit>().StartWith(Unit.Default); }
		}

		public IObservable<Unit> Unloaded
		{
			get { return Observable.Never<Unit>(); }
		}

		public IObservable<Unit> GetLoadedForElementName(string name)
		{
			return Loaded;
		}

		public IObservable<Unit> GetUnLoadedForElementName(string name)
		{
			return Unloaded;
		}
	}
}
