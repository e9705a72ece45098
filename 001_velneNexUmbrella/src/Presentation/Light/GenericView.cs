/*
 * Adapts a framework element into a view whose loaded state callers can observe. The element is
 * held weakly. Its Loaded and Unloaded events, observed on the dispatcher scheduler, push true or
 * false into one shared subject. The Loaded and Unloaded streams read that subject. The
 * element-name methods instead observe a named child's own raw events.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella.Observables;
using System.Reactive.Subjects;
using System.Reactive;
using Windows.UI.Xaml;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public class GenericView : IView
	{
		/// <summary>
		/// Weak, so the view does not keep the element alive; Control returns null once it is
		/// collected.
		/// </summary>
		private readonly WeakReference _control;
		private readonly ISubject<bool> _loadedState;
		private readonly IScheduler _eventScheduler;

		public GenericView(IFrameworkElement control, IScheduler dispatcher, bool alreadyLoaded = false)
			: this(control, dispatcher, dispatcher, alreadyLoaded)
		{
		}

		public GenericView(IFrameworkElement control, IScheduler dispatcher, IScheduler eventScheduler, bool alreadyLoaded = false)
		{
			if (control == null) throw new ArgumentNullException("control");
			if (dispatcher == null) throw new ArgumentNullException("dispatcher");

			Dispatcher = dispatcher;
			_eventScheduler = eventScheduler;
			_control = new WeakReference(control);
			// Created on the event scheduler, which defaults to the dispatcher when the shorter
			// constructor is used.
			_loadedState = new ReplayOneSubject<bool>(_eventScheduler);
			// Seeds the state for elements that have already raised Loaded before this view was
			// built.
			if (alreadyLoaded)
			{
				_loadedState.OnNext(true);
			}

			Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => new RoutedEventHandler(h), h => Control.Loaded += h, h => Control.Maybe(p => p.Loaded -= h), Dispatcher)
				.Subscribe(_ => _loadedState.OnNext(true), ex => this.Log().Error(ex));
			Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => new RoutedEventHandler(h), h => Control.Unloaded += h, h => Control.Maybe(p => p.Unloaded -= h), Dispatcher)
				.Subscribe(_ => _loadedState.OnNext(false), ex => this.Log().Error(ex));
		}

		public IScheduler Dispatcher
		{
			get;
			private set;
		}

		public IFrameworkElement Control
		{
			get { return _control.Target as IFrameworkElement; }
		}

		public IObservable<Unit> Loaded
		{
			get
			{
				// DistinctUntilChanged collapses repeats: a state sequence true, true, false, true
				// yields two Loaded notifications, not three.
				return _loadedState.DistinctUntilChanged().WhereTrue().SelectUnit();
			}
		}

		public IObservable<Unit> Unloaded
		{
			get
			{
				return _loadedState.DistinctUntilChanged().WhereFalse().SelectUnit();
			}
		}

		#region Element disambiguation

		public IObservable<Unit> GetLoadedForElementName(string name)
		{
			var control = Control;
			// A collected control yields a stream that never fires rather than an error.
			if (control == null) return Observable.Never<Unit>();

			var element = control.FindName(name);
			if (element == null)
			{
				// A missing name throws at call time, not through the returned observable.
				throw new ArgumentOutOfRangeException("name", "Control not found");
			}
			// Raw element events, not deduplicated through the shared loaded state as Loaded is.
			return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => new RoutedEventHandler(h), h => element.Loaded += h, h => element.Loaded -= h, Dispatcher)
				.Select(_ => new Unit());
		}
		public IObservable<Unit> GetUnLoadedForElementName(string name)
		{
			var control = Control;
			if (control == null) return Observable.Never<Unit>();

			var element = control.FindName(name);
			if (element == null)
			{
				throw new ArgumentOutOfRangeException("name", "Control not found");
			}

			return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => new RoutedEventHandler(h), h => element.Unloaded += h, h => element.Unloaded -= h, Dispatcher)
				.Select(_ => new Unit());
		}

		#endregion
	}
}
