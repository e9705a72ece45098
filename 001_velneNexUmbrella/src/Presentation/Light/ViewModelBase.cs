/*
 * Provides a view model base that keeps bindable values in a locked dictionary and raises change
 * notices, moving onto the view's dispatcher when the calling thread lacks dispatcher access.
 * Construction creates the builder and ties the cancellation source to the subscription set.
 * Injection (OnInjected) then creates the dynamic properties, runs registered extensions and
 * applies the chained builder selectors. After that, SetView takes the view's dispatcher and wires
 * the loaded and unloaded events. Every subscription, the dynamic properties and the cancellation
 * source live in one CompositeDisposable, so Dispose tears them down together and cancels
 * CancellationToken, while a nested proxy sorts dynamic properties for the debugger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Services.Diagnostics;
using Windows.UI.Core;
using System.Reflection;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Threading;
using velneNex.Umbrella.Extensions;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Diagnostics.Eventing;
using velneNex.Umbrella.Concurrency;
using IObservable = System.IObservable<System.Reactive.Unit>;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// A base class for all Viewmodels.
	/// </summary>
	[Windows.UI.Xaml.Data.Bindable]
	[DebuggerTypeProxy(typeof(ViewModelBase.ViewModelBaseDebuggerProxy))]
	public partial class ViewModelBase : Injectable, IDisposable, INotifyPropertyChanged, IViewModelExtensionProvider, IViewModelExtensionSource
	{
		/// <summary>
		/// Exposes the id under which this class's trace events are written, so tracing tools can
		/// subscribe to them.
		/// </summary>
		public static class TraceProvider
		{
			public static readonly Guid Id = Guid.Parse("{B5B80D3D-742E-44AD-BB68-18637CA1E3A7}");
		}

		/// <summary>
		/// Resolved once for the type; every write below checks IsEnabled first, so no payload
		/// strings are built when tracing is off.
		/// </summary>
		private static readonly IEventProvider _trace = Tracing.Get(TraceProvider.Id);

		/// <summary>
		/// The name of the counter for view models that have been created.
		/// </summary>
		public const string CreatedTotalViewModelsCounter = "ViewModelBase.CreatedTotal";

		/// <summary>
		/// The name of the counter for view models that have been finalized.
		/// </summary>
		public const string DestroyedTotalViewModelsCounter = "ViewModelBase.DestroyedTotal";

		/// <summary>
		/// The name of the counter for view models that have been disposed.
		/// </summary>
		public const string DisposedTotalViewModelsCounter = "ViewModelBase.DisposedTotal";

		/// <summary>
		/// The name of the counter for view models that have been loaded.
		/// </summary>
		public const string LoadedTotalViewModelsCounter = "ViewModelBase.LoadedTotal";

		/// <summary>
		/// Null until SetView runs; while it is null, OnPropertyChanged raises on the calling
		/// thread and the PropertyStore setter falls back to the default scheduler.
		/// </summary>
		private IScheduler _dispatcher;

		/// <summary>
		/// Created in the constructor and reused by every ApplyBuilder call.
		/// </summary>
		private readonly ViewModelBuilder _builder;
		/// <summary>
		/// Set through RegisterExtensionBuilder and invoked during OnInjected, or by
		/// ApplyExtensions for another view model.
		/// </summary>
		private Action<ViewModelBase> _registerExtensions;

		/// <summary>
		/// 	Raised when a property on this object has a new value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets a value indicating whether this instance is in design mode.
		/// </summary>
		/// <value>The is in design mode.</value>
		private static bool IsInDesignMode
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Completed at most once by SetView; a second TrySetResult fails and SetView throws, so
		/// View awaiters only ever see the first view.
		/// </summary>
		private readonly TaskCompletionSource<IView> _view = new TaskCompletionSource<IView>();

		/// <summary>
		/// Owns everything that must end with the view model: the cancellation source, the dynamic
		/// properties, the handler-removal action and the view event subscriptions.
		/// </summary>
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		/// <summary>
		/// Disposed through _subscriptions; disposing it cancels CancellationToken.
		/// </summary>
		private readonly CancellationDisposable _tokenSource = new CancellationDisposable();
		/// <summary>
		/// Null until OnInjected runs; the indexer throws and IsReady is false while it is null.
		/// </summary>
		private DynamicProperties _dynamicProperties;

		/// <summary>
		/// Keyed by extension type, so each view model holds at most one extension per type.
		/// </summary>
		private readonly SynchronizedDictionary<Type, IViewModelExtension> _extensions = new SynchronizedDictionary<Type, IViewModelExtension>();
		/// <summary>
		/// Build chains selectors here before injection; ApplyBuilder resets it to identity, so
		/// each selector runs once.
		/// </summary>
		private Func<IViewModelBuilder, IViewModelBuilder> _builderSelector = (b => b); // Default behavior
		/// <summary>
		/// False until the first ApplyBuilder, which is the only call that may replace the property
		/// store and Name.
		/// </summary>
		private bool _isPostInjectionBuild;
		/// <summary>
		/// Not readonly because the builder's PropertyStore or the PropertyStore setter can swap
		/// the whole store.
		/// </summary>
		private SynchronizedDictionary<string, object> _items = new SynchronizedDictionary<string, object>();
		/// <summary>
		/// Kept apart from _items and never replaced, so it is usable before injection.
		/// </summary>
		private readonly ISynchronizable<IDictionary<string, object>> _volatileStore = new SynchronizedDictionary<string, object>();

		/// <summary>
		/// Passed to OnLoaded and cleared only by the base OnLoaded, so an override that skips the
		/// base call keeps seeing true.
		/// </summary>
		private bool _firstLoad = true;		

		/// <summary>
		/// Gets the thread pool scheduler.
		/// </summary>
		[NonBindable]
		[Legacy("NV0116")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public IScheduler ThreadPoolScheduler { get; } = Schedulers.Default;

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewModelBase" /> class.
		/// </summary>
		public ViewModelBase()
		{
			if (_trace.IsEnabled)
			{
				_trace.WriteEvent(1, GetType().ToString());
			}
			Performance.Increment(CreatedTotalViewModelsCounter);
			this._builder = new ViewModelBuilder(this);
			// Tying the cancellation source to _subscriptions means Dispose cancels
			// CancellationToken as part of the same teardown.
			_tokenSource.DisposeWith(_subscriptions);
		}

		public ViewModelBase(string name)
			: this()
		{
			// A name set here can be overwritten by the builder's Name on the first ApplyBuilder;
			// a non-empty name makes RegisterViewEvents watch only the element of that name.
			Name = name;
		}

		/// <summary>
		/// Gets the view binded to this view model.
		/// </summary>
		/// <value>The view.</value>
		[NonBindable]
		[Legacy("NV0037")]
		public Task<IView> View
		{
			get
			{
				return _view.Task;
			}
		}

		/// <summary>
		/// Sets the view bind to this view model.
		/// </summary>
		/// <param name="view">The view.</param>
		[Legacy("NV0037")]
		public void SetView(IView view)
		{
			// Fails fast unless RaiseViewEvents has a value, so the choice of wiring view events
			// must be made before any view is attached.
			if (!_builder.RaiseViewEvents.HasValue)
			{
				throw new InvalidOperationException("The property ViewModelBaseConfiguration.RaiseViewEventsDefault has not been set. See the property description for more information.");
			}

			// Injection creates _dynamicProperties, which receives the dispatcher just below.
			if (ServiceLocator == null)
			{
				throw new InvalidOperationException("Injection must be done before setting the view.  Set the ServiceLocator on the ViewModel before your operation.");
			}

			// The dispatcher is taken before events are wired and before the task completes, so
			// later notices and View continuations can marshal onto it.
			this._dispatcher = view.Dispatcher;
			this._dynamicProperties.SetDispatcher(_dispatcher);

			if (_builder.RaiseViewEvents.Value)
			{
				RegisterViewEvents(this, view);
			}

			// Completing the task last means View awaiters resume only after the dispatcher and
			// view events are in place.
			if (!_view.TrySetResult(view))
			{
				throw new InvalidOperationException("Cannot set the view twice");
			}
		}

		[NonBindable]
		public CompositeDisposable Subscriptions { get { return _subscriptions; } }

		/// <summary>
		/// A property that stores the cancellationtoken for all disposables.  Set an item as "DisposeWith" to dispose with view.  Dispose the viewmodel to cancel all items.
		/// </summary>
		public CancellationToken CancellationToken { get { return _tokenSource.Token; } }

		/// <summary>
		/// Handlers hold the view model only through a WeakReference and read its target on each
		/// event, so the view's event streams don't keep it alive.
		/// </summary>
		private static void RegisterViewEvents(ViewModelBase vm, IView view)
		{
			var weakVM = new WeakReference(vm);
			Action<Action<ViewModelBase>> tryDo = a => (weakVM.Target as ViewModelBase).Maybe(a);

			// With no name, the whole view's Loaded and Unloaded drive the callbacks; with a name,
			// only that element does, and the name is added to the error log label.
			if (!vm.Name.HasValue())
			{
				// Errors from the stream are logged rather than rethrown; all four subscriptions
				// end when the view model is disposed.
				view.Loaded
					.Subscribe(_ => tryDo(v => v.OnLoadedPerf(v._firstLoad)), ex => tryDo(v => v.Log().Error("Loaded", ex)))
					.DisposeWith(vm._subscriptions);
				view.Unloaded
					.Subscribe(_ => tryDo(v => v.OnUnloaded()), ex => tryDo(v => v.Log().Error("Unloaded", ex)))
					.DisposeWith(vm._subscriptions);
			}
			else
			{
				view.GetLoadedForElementName(vm.Name)
					.Subscribe(_ => tryDo(v => v.OnLoadedPerf(v._firstLoad)), ex => tryDo(v => v.Log().Error("Loaded-" + v.Name, ex)))
					.DisposeWith(vm._subscriptions);
				view.GetUnLoadedForElementName(vm.Name)
					.Subscribe(_ => tryDo(v => v.OnUnloaded()), ex => tryDo(v => v.Log().Error("Unloaded-" + v.Name, ex)))
					.DisposeWith(vm._subscriptions);
			}
		}

		/// <summary>
		/// Called when the view is unloaded.
		/// </summary>
		protected virtual void OnUnloaded()
		{
			if (this.Log().IsDebugEnabled)
			{
				this.Log().DebugFormat("{0}.OnUnloaded() (h:{1:X8})", GetType(), GetHashCode());
			}
		}

		/// <summary>
		/// Wraps OnLoaded in a timing scope, so overrides are measured along with the base work.
		/// </summary>
		private void OnLoadedPerf(bool firstLoad)
		{
			using (Performance.Measure("ViewModelBase.Loaded"))
			{
				OnLoaded(firstLoad);
			}
		}

		/// <summary>
		/// Called when [loaded].
		/// </summary>
		protected virtual void OnLoaded(bool firstLoad)
		{
			if (this.Log().IsDebugEnabled)
			{
				this.Log().DebugFormat("{0}.OnLoaded({1}) (h:{2:X8})", GetType(), firstLoad, GetHashCode());
			}
			Performance.Increment(LoadedTotalViewModelsCounter);
			// After the first load, _firstLoad stays false, so every later load passes false.
			if (firstLoad)
			{
				_firstLoad = false;
			}
		}

		/// <summary>
		/// Configures this view model with a builder selector.
		/// Before injection, the selectors are chained and applied once injection is done; after injection, the selector is applied immediately.
		/// <param name="builderSelector">A builder representing the construction behavior.</param>
		/// </summary>
		public void Build(Func<IViewModelBuilder, IViewModelBuilder> builderSelector)
		{
			// Before injection, Build(A) then Build(B) yields b => B(A(b)), so A runs first on the
			// builder; after injection, the new selector replaces the pending one and is applied
			// at once.
			if (_isPostInjectionBuild)
			{
				this._builderSelector = builderSelector;
				ApplyBuilder();
			}
			else
			{
				var existingSelector = _builderSelector;
				_builderSelector = b => builderSelector(existingSelector(b));
			}
		}

		[NonBindable]
		public override IServiceLocator ServiceLocator
		{
			get
			{
				// IsInDesignMode returns false here, so this always returns the base locator.
				return IsInDesignMode ? Microsoft.Practices.ServiceLocation.ServiceLocator.Current : base.ServiceLocator;
			}
			set
			{
				base.ServiceLocator = value;
			}
		}

		protected override void OnInjected()
		{
			base.OnInjected();

			// The activity is null when tracing is off; a using block accepts null and simply
			// skips disposal.
			IDisposable traceActivity = _trace.IsEnabled
				? _trace.WriteEventActivity(2, 3, GetType().ToString())
				: null;
			using (traceActivity)
			{
				if (this.Log().IsDebugEnabled)
				{
					this.Log().DebugFormat("{0}.OnInjected() (h:{1:X8})", GetType(), GetHashCode());
				}

				// Registered for disposal; the dispatcher may still be null here, and SetView
				// passes it again later.
				this._dynamicProperties = new DynamicProperties(this).DisposeWith(this.Subscriptions);
				this._dynamicProperties.SetDispatcher(_dispatcher);

				this._dynamicProperties.PropertyChanged += OnDynamicPropertiesPropertyChanged;

				// Detaching the handler is added as a disposable, so it runs when Subscriptions is
				// disposed.
				this.Subscriptions.Add(
				new Action(
					() =>
					{
						this._dynamicProperties.PropertyChanged -= OnDynamicPropertiesPropertyChanged;
					}).ToDisposable());

				// Extensions registered through RegisterExtensionBuilder run before the builder is
				// applied.
				if (this._registerExtensions != null)
				{
					this._registerExtensions(this);
				}

				ApplyBuilder();
			}
		}

		private void OnDynamicPropertiesPropertyChanged(string propertyName)
		{
			// Dynamic property changes surface as indexer notices; a change to Title is raised as
			// Item[Title], the path that binds through this[string].
			RaisePropertyChanged("Item[" + propertyName + "]");
		}

		/// <summary>
		/// The first call, from OnInjected, may take the property store and name from the builder;
		/// later calls, from Build, only run the selector and BuildDependencies with true.
		/// Afterwards the selector is reset to identity so it is not applied again.
		/// </summary>
		private void ApplyBuilder()
		{
			using (Performance.Measure("ViewModelBase.{0}.ApplyBuilder()".InvariantCultureFormat(GetType())))
			{
				_builderSelector(_builder);
				if (!_isPostInjectionBuild)
				{
					if (_builder.PropertyStore != null)
					{
						_items = _builder.PropertyStore;
					}
					if (_builder.Name != null) { Name = _builder.Name; }
				}

				using (Performance.Measure("ViewModelBase.{0}.ApplyBuilder()".InvariantCultureFormat(GetType()) + ".BuildDependencies"))
				{
					this._builder.BuildDependencies(this._isPostInjectionBuild);
				}

				_builderSelector = b => b;
				_isPostInjectionBuild = true;
			}
		}

		/// <summary>
		/// Called when a [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.Log().IsDebugEnabled)
			{
				this.Log().DebugFormat("{0}.OnPropertyChanged({1}) (h:{2:X8})", GetType(), propertyName, GetHashCode());
			}

			// Marshals to the view's dispatcher only when one is known and the current thread
			// lacks access; otherwise it raises synchronously.
			if (this._dispatcher != null && !DesignTimeHelper.HasDispatcherAccess)
			{
				this._dispatcher.Schedule(() => RaisePropertyChanged(propertyName));
			}
			else
			{
				RaisePropertyChanged(propertyName);
			}
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (_trace.IsEnabled)
			{
				_trace.WriteEvent(5, GetType().ToString(), propertyName);
			}

			if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Sets a property value in the persistence store and raises the property change when the value changes.
		/// </summary>
		/// <typeparam name="T">The type</typeparam>
		/// <param name="selector">The property.</param>
		/// <param name="value">The value.</param>
		protected internal virtual void SetValue<T>(string selector, T value)
		{
			SetValue(selector, value, false, null);
		}

		/// <summary>
		/// Compares and stores under the writer lock but raises the notice after releasing it, so
		/// handlers that read values don't run while the lock is held. A missing key reads as
		/// default(T): setting 0 on an unset int raises nothing, while setting 5 stores it and
		/// raises once.
		/// </summary>
		protected virtual void SetValue<T>(string propertyName, T value, bool asDependency, Action onChanged)
		{
			{
				if (_items == null) { throw new InvalidOperationException("Cannot set a propery value before the persistence store has been initialized."); }
				var update = false;
				using (_items.Lock.CreateWriterScope())
				{
					// The stored value is cast to T, so storing one type and later setting another
					// type under the same name throws.
					var existing = (T)_items.Target.GetValueOrDefault(propertyName, (object)default(T));
					if (!Equals(value, existing))
					{
						_items.Target[propertyName] = value;
						update = true;
					}
				}
				if (update)
				{
					OnPropertyChanged(propertyName);
				}
			}
		}

		/// <summary>
		/// Gets a dependency property value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="propertyName">The propert name.</param>
		/// <returns></returns>
		protected virtual T GetValue<T>([CallerMemberName] string propertyName = null)
		{
			// [CallerMemberName] lets a property getter call GetValue<T>() and use its own name as
			// the key; a missing key yields default(T) without storing anything.
			return (T)((IDictionary<string, object>)_items).GetValueOrDefault(propertyName, (object)default(T));
		}

		protected internal virtual T GetValue<T>(string propertyName, Func<T> factory)
		{
			// Unlike the other overload, a missing value is created by factory and stored, so
			// later reads return the same instance.
			return (T)_items.FindOrCreate(propertyName, () => (object)factory());
		}

		/// <summary>
		/// Gets the dispatcher scheduler.
		/// </summary>
		/// <value>The dispatcher scheduler.</value>
		[Legacy("NV0116")]
		[NonBindable]
		protected IScheduler DispatcherScheduler { get { return _dispatcher; } }

		#region IDisposable Members

		/// <summary>
		/// 	Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (_trace.IsEnabled)
			{
				_trace.WriteEvent(4, GetType().ToString());
			}
			// Finalization is suppressed only when performance counters are off, so with counters
			// on the finalizer still runs and counts the destroyed instance.
			Dispose(true);
			if (!Performance.IsEnabled)
			{
				GC.SuppressFinalize(this);
			}
		}

		public virtual void Dispose(bool disposing)
		{
			// Repeat calls do nothing; only disposing=true tears down the subscriptions and
			// cancels the token.
			if (_isDisposed) return;

			if (disposing)
			{
				if (this.Log().IsDebugEnabled)
				{
					this.Log().DebugFormat("{0}.Dispose({1}) (h:{2:X8})", GetType(), disposing, GetHashCode());
				}

				Performance.Increment(DisposedTotalViewModelsCounter);
				try
				{
					// Failures while disposing subscriptions are logged at debug level only, so
					// Dispose does not throw from here.
					_subscriptions.Dispose();
				}
				catch (Exception e)
				{
					if (this.Log().IsDebugEnabled)
					{
						this.Log().DebugFormat(e);
					}
				}
			}
			_isDisposed = true;
			if (!Performance.IsEnabled)
			{
				Performance.Increment(DestroyedTotalViewModelsCounter);
			}
		}

		~ViewModelBase()
		{
			Performance.Increment(DestroyedTotalViewModelsCounter);
			// Dispose(false) skips the subscription teardown, because other managed objects may
			// already be finalized.
			Dispose(false);
		}
		#endregion

		private bool _isDisposed;

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}
		private string _name;

		/// <summary>
		/// Determines whether the specified property name is valid.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		[Conditional("DEBUG")]
		private void IsValidProperty(string propertyName)
		{
			// Compiled only in DEBUG builds and checked only with a debugger attached; indexer
			// names such as Item[x] are exempt.
			if (Debugger.IsAttached && !propertyName.StartsWith("Item[") && GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Where(p => p.Name == propertyName).FirstOrDefault() == null)
			{
				throw new InvalidOperationException(propertyName + " does not exist");
			}
		}
	}

	/// <summary>
	/// Global settings for Viewmodelbase behavior
	/// </summary>
	public static class ViewModelBaseConfiguration
	{
		/// <summary>
		/// Gets or sets the behavior for ViewModelBase "SetView" feature
		/// </summary>
		public static bool? RaiseViewEventsDefault { get; set; }
	}

	// Unroll IViewModelExtensionProvider and IViewModelExtensionSource
	partial class ViewModelBase
	{
		TExtension IViewModelExtensionProvider.FindOrCreateExtension<TExtension>(Func<TExtension> builder)
		{
			// The builder runs only when no extension of TExtension is stored yet, so later calls
			// return the first instance.
			return (TExtension)_extensions.FindOrCreate(typeof(TExtension), () => (IViewModelExtension)builder());
		}

		void IViewModelExtensionProvider.ApplyExtensions(ViewModelBase viewModel)
		{
			// Applies this model's registered extension setup to the given view model, which may
			// be a different instance.
			if (_registerExtensions != null)
			{
				_registerExtensions(viewModel);
			}
		}

		internal void RegisterExtensionBuilder(Action<ViewModelBase> registerExtensions)
		{
			_registerExtensions = registerExtensions;
		}

		/// <summary>
		/// A place to put all volatile state.  Doesn't require an initialize first, and thread safe.
		/// </summary>
		ISynchronizable<IDictionary<string, object>> IViewModelExtensionSource.VolatileStore { get { return _volatileStore; } }

		/// <summary>
		/// The place where persistence store properties are stored.
		/// </summary>
		SynchronizedDictionary<string, object> IViewModelExtensionSource.PropertyStore
		{
			get { return _items; }
			set
			{
				// Swapping the store raises a notice for every key, scheduled on the dispatcher or
				// on the default scheduler when no view is set, so bindings reread values from the
				// new store.
				_items = value;
				(_dispatcher ?? Schedulers.Default).Schedule(
					() => _items.Lock.Read(d => d.ForEach(p => OnPropertyChanged(p.Key))));
			}
		}

		IDynamicProperties IViewModelExtensionSource.DynamicProperties => _dynamicProperties;

		public object this[string property]
		{
			get
			{
				// Dynamic properties exist only after OnInjected, so both accessors require
				// injection first.
				if (_dynamicProperties == null)
					throw new InvalidOperationException(
						"Dynamic properties not initialized – ensure ServiceLocator is set");
				return _dynamicProperties[property];
			}
			set
			{
				if (_dynamicProperties == null)
					throw new InvalidOperationException(
						"Dynamic properties not initialized – ensure ServiceLocator is set");
				_dynamicProperties[property] = value;
			}
		}

		[NonBindable]
		public bool IsReady
		{
			// True once OnInjected has created the dynamic properties.
			get { return _dynamicProperties != null; }
		}
	}

	partial class ViewModelBase
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public object GetDebuggerProxy()
		{
			return new ViewModelBaseDebuggerProxy(this);
		}

		class ViewModelBaseDebuggerProxy
		{
			public ViewModelBaseDebuggerProxy(ViewModelBase vmBase)
			{
				// Reads the view only if SetView already completed the task, so Result never
				// blocks in the debugger.
				if (vmBase._view.Task.Status == TaskStatus.RanToCompletion)
				{
					View = vmBase._view.Task.Result;
				}

				var commands = GetTypedProperties<ICommand>(vmBase);
				var asyncValueVM = GetTypedProperties<IAsyncValueViewModel>(vmBase);
				var childrenVM = GetTypedProperties<ViewModelBase>(vmBase);

				// Properties already shown as commands, async values or child view models are left
				// out of DynamicProperties.
				var otherProperties = GetOtherProperties(vmBase, commands.Concat(asyncValueVM).Concat(childrenVM));

				DynamicProperties = otherProperties;
				ChildrenViewModels = childrenVM.Select(p => new ChildVMProxy(p.Name, ((_IDynamicProperty)p).PeekLastValue() as ViewModelBase)).Cast<object>().ToList();
				AsyncValueViewModels = asyncValueVM.Select(p => ((_IDynamicProperty)p).PeekLastValue() as IAsyncValueViewModel).ToList();

				try
				{
					// An UnauthorizedAccessException is swallowed, so the proxy is still built
					// without commands.
					Commands = vmBase.CommandProvider().RegisteredCommands.Select(k => k.Value).ToList();
				}
				catch (UnauthorizedAccessException)
				{
					// Nothing
				}
			}

			private IList<IDynamicProperty> GetTypedProperties<T>(ViewModelBase vmBase)
			{
				return
					vmBase._dynamicProperties.Properties.Where(
						p =>
						{
							// PeekLastValue supplies the current value for the type test; null
							// values are never counted as typed.
							var value = ((_IDynamicProperty)p).PeekLastValue();
							return value != null && typeof(T).IsAssignableFrom(value.GetType());
						}).ToList();
			}

			private IList<IDynamicProperty> GetOtherProperties(ViewModelBase vmBase, IEnumerable<IDynamicProperty> excludedProperties)
			{
				var listExcludedProperties = excludedProperties.ToArray();
				return
					vmBase._dynamicProperties.Properties.Where(p => !listExcludedProperties.Contains(p)).ToList();
			}

			private IView View { set; get; }

			private IList<object> ChildrenViewModels { set; get; }

			private IList<IDynamicProperty> DynamicProperties { set; get; }

			private IList<ICommand> Commands { set; get; }

			private IList<IAsyncValueViewModel> AsyncValueViewModels { set; get; }

			/// <summary>
			/// Shows each child under its property name, with the child's members in place of a
			/// wrapper node.
			/// </summary>
			[DebuggerDisplay("{Value}", Name = "{Name,nq}")]
			class ChildVMProxy
			{
				public ChildVMProxy(string name, ViewModelBase vm)
				{
					Name = name;
					Value = vm;
				}

				[DebuggerBrowsable(DebuggerBrowsableState.Never)]
				[DebuggerHidden]
				public string Name { set; private get; }

				[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
				public ViewModelBase Value { set; private get; }
			}
		}
	}
}
