using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;
using velneNex.Umbrella.Web.Query.Cache;
using ContentPresenter = Windows.UI.Xaml.Controls.ContentPresenter;
using Exception = System.Exception;
using System.Reactive;

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	///    Wraps a visual three-states presentation of an AsyncValueViewModel.
	/// </summary>
	[ContentProperty(Name = "ValueTemplate")]
	[DebuggerDisplay("AVP-{Name}")]
	public class AsyncValuePresenter : Control
	{
		public static Func<AsyncValuePresenter, IObservable<bool>> CreateControlsGateProvider { get; set; }

		private ContentPresenter _refreshingPresenter;
		private ContentPresenter _valuePresenter;
		private ContentPresenter _errorPresenter;
		private ContentPresenter _emptyPresenter;
		private ContentPresenter _waitingPresenter;
		private Func<IScheduler> _scheduler;

		private CachePolicy _cachePolicy;
		CompositeDisposable _subscriptions;
		SerialDisposable _preservedSizeSubscription;
		SerialDisposable _gateSubscription;

		private DataContextValue _contextData;

		/// <summary>
		///    The template to show while waiting for a first value.
		/// </summary>
		public static readonly DependencyProperty WaitingTemplateProperty =
			DependencyProperty.Register("WaitingTemplate", typeof (DataTemplate), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		[System.ComponentModel.Category("Format")]
		public DataTemplate WaitingTemplate
		{
			get { return GetValue(WaitingTemplateProperty) as DataTemplate; }
			set { SetValue(WaitingTemplateProperty, value); }
		}

		/// <summary>
		///    The template to show when we have values, but there is a refresh underway.
		/// </summary>
		public static readonly DependencyProperty RefreshingTemplateProperty =
			DependencyProperty.Register("RefreshingTemplate", typeof(DataTemplate), typeof(AsyncValuePresenter),
				new PropertyMetadata(null));

		public DataTemplate RefreshingTemplate
		{
			get { return GetValue(RefreshingTemplateProperty) as DataTemplate; }
			set { SetValue(RefreshingTemplateProperty, value); }
		}

		/// <summary>
		///    The template to show when an error occurred and is available throught LastError
		///    control property. No value, no error.
		/// </summary>
		public static readonly DependencyProperty ErrorTemplateProperty =
			DependencyProperty.Register("ErrorTemplate", typeof (DataTemplate), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		public DataTemplate ErrorTemplate
		{
			get { return GetValue(ErrorTemplateProperty) as DataTemplate; }
			set { SetValue(ErrorTemplateProperty, value); }
		}

		/// <summary>
		///    The template to show when we have a value (which one does not matter). Values span accross
		///    the state OperationInitiated, OperationValueAvailable and OperationWithNoValueAvailable.
		/// </summary>
		public static readonly DependencyProperty ValueTemplateProperty =
			DependencyProperty.Register("ValueTemplate", typeof (DataTemplate), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		public DataTemplate ValueTemplate
		{
			get { return GetValue(ValueTemplateProperty) as DataTemplate; }
			set { SetValue(ValueTemplateProperty, value); }
		}

		/// <summary>
		///    Template Selector to use with the ValueTemplate. Values span accross
		///    the state OperationInitiated, OperationValueAvailable and OperationWithNoValueAvailable.
		/// </summary>
		public static readonly DependencyProperty ValueTemplateSelectorProperty =
			DependencyProperty.Register("ValueTemplateSelector", typeof (DataTemplateSelector), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		public DataTemplateSelector ValueTemplateSelector
		{
			get { return GetValue(ValueTemplateSelectorProperty) as DataTemplateSelector; }
			set { SetValue(ValueTemplateSelectorProperty, value); }
		}

		/// <summary>
		///    Template Selector to use with the ErrorTemplate.
		/// </summary>
		public static readonly DependencyProperty ErrorTemplateSelectorProperty =
			DependencyProperty.Register("ErrorTemplateSelector", typeof (DataTemplateSelector), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		public DataTemplateSelector ErrorTemplateSelector
		{
			get { return GetValue(ErrorTemplateSelectorProperty) as DataTemplateSelector; }
			set { SetValue(ErrorTemplateSelectorProperty, value); }
		}

		/// <summary>
		/// The template to show when the async operation initialization yields no value.
		/// </summary>
		public static readonly DependencyProperty EmptyTemplateProperty =
			DependencyProperty.Register("EmptyTemplate", typeof(DataTemplate), typeof(AsyncValuePresenter), new PropertyMetadata(null));

		public DataTemplate EmptyTemplate
		{
			get { return GetValue(EmptyTemplateProperty) as DataTemplate; }
			set { SetValue(EmptyTemplateProperty, value); }
		}

		/// <summary>
		///    The message to show when the UI is showing the RefreshingTemplate (only available when UseRefreshingState is True).
		/// </summary>
		public static readonly DependencyProperty RefreshingMessageProperty =
			DependencyProperty.Register("RefreshingMessage", typeof(string), typeof(AsyncValuePresenter), new PropertyMetadata(null));

		public string RefreshingMessage
		{
			get { return GetValue(RefreshingMessageProperty) as string; }
			set { SetValue(RefreshingMessageProperty, value); }
		}

		/// <summary>
		///    The message to show when the UI is showing the ErrorTemplate.
		/// </summary>
		public static readonly DependencyProperty ErrorMessageProperty =
			DependencyProperty.Register("ErrorMessage", typeof (string),
				typeof (AsyncValuePresenter), new PropertyMetadata(null));

		public string ErrorMessage
		{
			get { return GetValue(ErrorMessageProperty) as string; }
			set { SetValue(ErrorMessageProperty, value); }
		}

		/// <summary>
		///    The message to show when the UI is showing the WaitingTemplate.
		/// </summary>
		public static readonly DependencyProperty WaitingMessageProperty =
			DependencyProperty.Register("WaitingMessage", typeof(string),
				typeof(AsyncValuePresenter), new PropertyMetadata(null));

		public string WaitingMessage
		{
			get { return GetValue(WaitingMessageProperty) as string; }
			set { SetValue(WaitingMessageProperty, value); }
		}

		/// <summary>
		/// The message to show when the UI is showing the EmptyTemplate.
		/// </summary>
		public static readonly DependencyProperty EmptyMessageProperty =
			DependencyProperty.Register("EmptyMessage", typeof(string),
				typeof(AsyncValuePresenter), new PropertyMetadata(null));

		public string EmptyMessage
		{
			get { return GetValue(EmptyMessageProperty) as string; }
			set { SetValue(EmptyMessageProperty, value); }
		}

		//
		// Other Properties
		//
		public static readonly DependencyProperty DataSourceProperty =
			DependencyProperty.Register("DataSource", typeof(object), typeof(AsyncValuePresenter),
				new PropertyMetadata(null, OnDataSourceChanged));

		public object DataSource
		{
			get { return GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}

		/// <summary>
		///    The presenter keeps its LastValue always up to date. This may be used for diagnostic, logging, etc.
		/// </summary>
		public static readonly DependencyProperty LastValueProperty =
			DependencyProperty.Register("LastValue", typeof (object), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		public object LastValue
		{
			get { return GetValue(LastValueProperty); }
			set { SetValue(LastValueProperty, value); }
		}

		public static readonly DependencyProperty LastErrorProperty =
			DependencyProperty.Register("LastError", typeof (object), typeof (AsyncValuePresenter),
				new PropertyMetadata(null));

		public object LastError
		{
			get { return GetValue(LastErrorProperty) as Exception; }
			set { SetValue(LastErrorProperty, value); }
		}

		public static readonly DependencyProperty DataStateProperty =
			DependencyProperty.Register("DataState", typeof (AsyncValueDataState), typeof (AsyncValuePresenter),
				new PropertyMetadata(AsyncValueDataState.NotInitialized, DataStateChanged));

		public AsyncValueDataState DataState
		{
			get { return (AsyncValueDataState) GetValue(DataStateProperty); }
			set { SetValue(DataStateProperty, value); }
		}

		private static void DataStateChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			var presenter = d as AsyncValuePresenter;
			if (presenter != null && !presenter._updatingDataState)
			{
				presenter.GoToStateNoGate((AsyncValueDataState)e.NewValue, CachePolicy.NoCache, true);
			}
		}

		public static readonly DependencyProperty ShowLoadingOnInitProperty =
			DependencyProperty.Register("ShowLoadingOnInit", typeof (bool), typeof (AsyncValuePresenter),
				new PropertyMetadata(false));

		public static readonly DependencyProperty UseRefreshingStateProperty =
			DependencyProperty.Register("UseRefreshingState", typeof(bool), typeof(AsyncValuePresenter),
				new PropertyMetadata(false));

		public bool UseRefreshingState
		{
			get { return (bool) GetValue(UseRefreshingStateProperty); }
			set { SetValue(UseRefreshingStateProperty, value); }
		}

		public bool ShowLoadingOnInit
		{
			get { return (bool) GetValue(ShowLoadingOnInitProperty); }
			set { SetValue(ShowLoadingOnInitProperty, value); }
		}

        /// <summary>
        ///    Allow you to decorate the control presented by the ValueTemplate (e.g. ContextActionsDecorator)
        /// </summary>
        public static readonly DependencyProperty ValueControlDecoratorProperty =
            DependencyProperty.Register("ValueControlDecorator", typeof(IControlDecorator), typeof(AsyncValuePresenter), null);

        public IControlDecorator ValueControlDecorator
        {
            get { return (IControlDecorator)GetValue(ValueControlDecoratorProperty); }
            set { SetValue(ValueControlDecoratorProperty, value); }
        }

        /// <summary>
        ///    If the reference of the LastValue does not change, the ValueTemplate is not reloaded
        /// </summary>
        public static readonly DependencyProperty CanReuseValueTemplateOnDataChangedProperty =
            DependencyProperty.Register("CanReuseValueTemplateOnDataChanged", typeof(bool), typeof(AsyncValuePresenter), new PropertyMetadata(true));

        public bool CanReuseValueTemplateOnDataChanged
        {
            get { return (bool)GetValue(CanReuseValueTemplateOnDataChangedProperty); }
            set { SetValue(CanReuseValueTemplateOnDataChangedProperty, value); }
        }

        /// <summary>
        ///    Preserve the size of the old control, and only apply the new control when it is fully loaded, reducing the size shift when replacing a progresse bar with a text block
        /// </summary>
        public static readonly DependencyProperty PreserveLastValueWidthProperty =
            DependencyProperty.Register("PreserveLastValueWidth", typeof(bool), typeof(AsyncValuePresenter), new PropertyMetadata(false, OnPreserveLastValueWidthChanged));

        public bool PreserveLastValueWidth
        {
            get { return (bool)GetValue(PreserveLastValueWidthProperty); }
            set { SetValue(PreserveLastValueWidthProperty, value); }
        }

        private static void OnPreserveLastValueWidthChanged(object dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var presenter = dependencyObject as AsyncValuePresenter;
            if (presenter == null)
            {
                return;
            }

            presenter.ClearPreservedSize(FrameworkElement.MinWidthProperty);
        }

        public static readonly DependencyProperty PreserveLastValueHeightProperty =
            DependencyProperty.Register("PreserveLastValueHeight", typeof(bool), typeof(AsyncValuePresenter), new PropertyMetadata(false, OnPreserveLastValueHeightChanged));

        public bool PreserveLastValueHeight
        {
            get { return (bool)GetValue(PreserveLastValueHeightProperty); }
            set { SetValue(PreserveLastValueHeightProperty, value); }
        }

        private static void OnPreserveLastValueHeightChanged(object dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var presenter = dependencyObject as AsyncValuePresenter;
            if (presenter == null)
            {
                return;
            }

            presenter.ClearPreservedSize(FrameworkElement.MinHeightProperty);
        }

        public static readonly DependencyProperty InitialWidthProperty =
            DependencyProperty.Register("InitialWidth", typeof(double), typeof(AsyncValuePresenter), new PropertyMetadata(0d));

        public double InitialWidth
        {
            get { return (double)GetValue(InitialWidthProperty); }
            set { SetValue(InitialWidthProperty, value); }
        }

        public static readonly DependencyProperty InitialHeightProperty =
            DependencyProperty.Register("InitialHeight", typeof(double), typeof(AsyncValuePresenter), new PropertyMetadata(0d));

        public double InitialHeight
        {
            get { return (double)GetValue(InitialHeightProperty); }
            set { SetValue(InitialHeightProperty, value); }
        }

        /// <summary>
        ///    Allow you to bypass the animations (page flip) IF any are supported, and fall back to VisibilityAnimation.
        /// </summary>
        public static readonly DependencyProperty IsAnimationDisabledProperty =
            DependencyProperty.Register("IsAnimationDisabled", typeof(bool), typeof(AsyncValuePresenter), new PropertyMetadata(true));

        public bool IsAnimationDisabled
        {
            get { return (bool)GetValue(IsAnimationDisabledProperty); }
            set { SetValue(IsAnimationDisabledProperty, value); }
        }

		public AsyncValuePresenter()
		{
			_scheduler = () => UIThread.Current;
			_scheduler = _scheduler.AsMemoized();
			Loaded += AsyncValuePresenter_Loaded;
			Unloaded += AsyncValuePresenter_Unloaded;
		}

        private void AsyncValuePresenter_Unloaded(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            Cleanup();
        }

        private void Unbind()
        {
			_dataSourceInitialized = false;
			_contextData.Maybe(c => c.Data = null);
			_contextData = null;
            DataState = AsyncValueDataState.NotInitialized;
            CleanupPresenter(_valuePresenter);
            CleanupPresenter(_errorPresenter);
            CleanupPresenter(_waitingPresenter);
            CleanupPresenter(_refreshingPresenter);
            CleanupPresenter(_emptyPresenter);
            LastValue = null;
			_subscriptions.Maybe(s => s.Dispose());
			_subscriptions = null;
        }

        private void CleanupPresenter(ContentPresenter presenter)
        {
            if (presenter != null)
            {
                (presenter.Content as IFrameworkElement).SelectOrDefault(c => c.DataContext = null);
                presenter.DataContext = null;
                presenter.Visibility = Visibility.Collapsed;
            }
        }

		private void Cleanup()
		{
			if (_contextData != null)
			{
				var valueSource = this.DataSource as IAsyncValueViewModel;
				if (valueSource != null && valueSource.IsDisposed)
				{
					if (this.Log().IsDebugEnabled)
					{
						this.Log().DebugFormat("AsyncValuePresenter_Unloaded: [{0}] is disposed, releasing the presenter.",
							valueSource.Name);
					}
					_contextData.Data = null;
                    _contextData = null;

                    if (!this.CanReuseValueTemplateOnDataChanged)
                    {
                        this._valuePresenter.Content = null;
                    }
                    LastValue = null;
				}
			}

            _subscriptions.Maybe(s => s.Dispose());
			_subscriptions = null;
		}

        private void AsyncValuePresenter_Loaded(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            SubscribeToData();
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _refreshingPresenter = (GetTemplateChild("PART_RefreshingPresenter") as ContentPresenter) ?? new ContentPresenter();
            _valuePresenter = (GetTemplateChild("PART_ValuePresenter") as ContentPresenter) ?? new ContentPresenter();
            _errorPresenter = (GetTemplateChild("PART_ErrorPresenter") as ContentPresenter) ?? new ContentPresenter();
            _emptyPresenter = (GetTemplateChild("PART_EmptyPresenter") as ContentPresenter) ?? new ContentPresenter();
            _waitingPresenter = (GetTemplateChild("PART_WaitingPresenter") as ContentPresenter) ?? new ContentPresenter();

			var val = ValueTemplate?.LoadContent() as IFrameworkElement;
			if (val != null && this.ValueControlDecorator != null)
			{
				val = this.ValueControlDecorator.Decorate(val);
			}

			_valuePresenter.Content = val;

            // Set these values on apply Template so we don't initially get an undefinite/size
            var initialWidth = InitialWidth;
            if (initialWidth != 0d)
            {
                SetPreservedSize(FrameworkElement.MinWidthProperty, initialWidth);
            }

            var initialHeight = InitialHeight;
            if (initialHeight != 0d)
            {
                SetPreservedSize(FrameworkElement.MinHeightProperty, initialHeight);
            }

			if (this.IsAnimationDisabled)
			{
				// Pre-set the various states to avoid any blink/flash if possible
				if (this.ShowLoadingOnInit)
				{
					SetTemplateAndData(_waitingPresenter, WaitingTemplate, mustReapplyTemplate: false);
					SetVisibility(_waitingPresenter, Visibility.Visible);
				}
			}

			_templateApplied = true;
            InternalDataSourceChanged(DataSource, null);
        }

		private bool _templateApplied;

		public static void OnDataSourceChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			var sender = d as AsyncValuePresenter;
			sender.InternalDataSourceChanged(e.NewValue, e.OldValue);
		}

		private void InternalDataSourceChanged(object dataSource, object oldValue)
		{
			if ((dataSource == null && oldValue != null) || (oldValue != null && dataSource != oldValue))
			{
				Unbind();
			}

			if (_templateApplied && !_dataSourceInitialized && dataSource != null)
			{
				_dataSourceInitialized = true;
				InitializeData();
			}
		}

		private bool _dataSourceInitialized;

        private void InitializeData()
        {
            LastValue = null;
            LastError = null;
            var vmInterface = (IAsyncValueViewModel) this.DataSource;
            if (vmInterface == null) return;

            SubscribeToData();

			// Kick off the first load of data
			vmInterface.ViewInitialized();
        }

        private void SubscribeToData()
        {
            var vmInterface = (IAsyncValueViewModel)this.DataSource;
            if (vmInterface == null || vmInterface.IsDisposed)
            {
                return;
            }

            if (_subscriptions != null || _valuePresenter == null || DataSource == null)
            {
                return;
            }

            _subscriptions = new CompositeDisposable();
			_preservedSizeSubscription = new SerialDisposable().DisposeWith(_subscriptions);
			_gateSubscription = new SerialDisposable().DisposeWith(_subscriptions);

            // Establish our value subscription, the one that changes the content of the valuePresenter during the initialization
            vmInterface.FullState.StartWith(GetInitialValueContext()).ObserveOn(_scheduler()).Subscribe(
                message => UpdateValueState(message),
                ex => this.Log().Error("SubscribeToData()-Error", ex)).DisposeWith(_subscriptions);
        }

        private AsyncValueState GetInitialValueContext()
        {
            var lastValue = LastValue;
            if (lastValue != null)
            {
                // If we have a LastValue, then this kick off the state machine with an initial state.
                // This is important when StaysVisible (from the CachePolicy) is true; when a transition occures (like Visibility Changed)
                // this allow us to do one last check of the cache instead of displaying DefaultValue or whatever. The state will then be updated
                // as soon as a CacheMiss or whatever is triggered by the DataLoader.
                return new AsyncValueState(AsyncValueDataState.ValuePresent, new ValueContext(lastValue, CachePolicy.CacheOnly), null);
            }

            // Else, go in "NotInitialized" mode because we don't have any previous value
            return new AsyncValueState(AsyncValueDataState.NotInitialized, null, null);
        }

        private void UpdateValueState(AsyncValueState message)
        {
            var newEntity = message.ValueContext?.Value;
            var cachePolicy = message.ValueContext?.CachePolicy ?? Web.Query.Cache.CachePolicy.CacheOnly;
            var forceTemplateSel = false;

            if (this.LastValue != newEntity)
            {
                this.LastValue = newEntity;

                if (message.State.IsInitialized())
                {
                    forceTemplateSel = this.SetDataContext(newEntity, null);
                }
            }
            else if (this.Log().IsDebugEnabled)
            {
                this.Log().DebugFormat(
                    "The new entity [{0}] did not change, AVP.ContextData has not been updated.", this.LastValue);
            }

            this.LastError = message.Error;

            this.GoToState(message.State, cachePolicy, forceTemplateSel);
        }

        private void GoToState(AsyncValueDataState state, CachePolicy cachePolicy, bool force = false)
        {
            if (CreateControlsGateProvider != null)
            {
                // This is mainly used for DataGrid.
                _gateSubscription.Disposable = CreateControlsGateProvider(this).WhereTrue().AsAsyncValue().ObserveOn(_scheduler()).Subscribe(_ =>
                    {
                        GoToStateNoGate(state, cachePolicy, force);
                    }, exc => this.Log().Error("Error waiting for CreateControlsGate", exc));
            }
            else
            {
                GoToStateNoGate(state, cachePolicy, force);
            }
        }

        private bool _updatingDataState;
        private void GoToStateNoGate(AsyncValueDataState state, CachePolicy cachePolicy, bool force = false)
        {
            if (!DesignTimeHelper.HasDispatcherAccess)
            {
                Scheduler.Schedule(_scheduler(), () => GoToStateNoGate(state, cachePolicy, force));
                return;
            }

            _updatingDataState = true;
            try
            {
                if (this.DataState == state && !force)
                {
                    this._cachePolicy = cachePolicy;
                    return;
                }

                if (state == AsyncValueDataState.Refreshing)
                {
                    // Only a Refreshing switch when valuePresent to Refreshing. A switch from Error or Empty to refreshing would be visual pollution, because then
                    // the content that is visible cannot be refreshed (because it has no value or the operation has failed)
                    if (this.DataState == AsyncValueDataState.ValuePresent || this.DataState == AsyncValueDataState.Empty)
                    {
                        if (this._cachePolicy == CachePolicy.CacheOnly && !force)
                        {
                            // The policy allows to ignore refreshing when a value is available because we specified the cache only, so no need to refresh.
                            this._cachePolicy = cachePolicy;
                            return;
                        }
                    }
                }

                if (state == AsyncValueDataState.Refreshing && this._contextData == null)
                {
                    // When refreshing with a null value, we show waiting, because refreshing should show the refreshing template.
                    state = AsyncValueDataState.Waiting;
                }

                if (this.DataState == AsyncValueDataState.ValuePresent && state != AsyncValueDataState.ValuePresent)
                {
                    if (this.PreserveLastValueWidth)
                    {
                        SetPreservedSize(FrameworkElement.MinWidthProperty, this._valuePresenter.ActualWidth);
                    }
                    if (this.PreserveLastValueHeight)
                    {
                        SetPreservedSize(FrameworkElement.MinHeightProperty, this._valuePresenter.ActualHeight);
                    }
                }

                var previousState = this.DataState;
                this.DataState = state;
                this._cachePolicy = cachePolicy;

                // Pre-set the content inside the template.
                switch (state)
                {
                    case AsyncValueDataState.Refreshing:
                        // Refreshing
                        if (this.UseRefreshingState)
                        {
                            this.SetTemplateAndData(_refreshingPresenter, this.RefreshingTemplate ?? this.WaitingTemplate, LastValue);
                        }
                        else if (
                            previousState != AsyncValueDataState.Error
                            && previousState != AsyncValueDataState.Empty)
                        {
                            this.ApplyValueTemplate();
                        }
                        break;
                    case AsyncValueDataState.ValuePresent:
                        this.ApplyValueTemplate();
                        break;
                    case AsyncValueDataState.Error:
                        // Error
                        if (this.ErrorTemplateSelector == null)
                        {
                            this.SetTemplateAndData(_errorPresenter, this.ErrorTemplate, null, this.LastError as Exception);
                        }
                        else
                        {
                            var template = this.ErrorTemplateSelector.SelectTemplate(this.LastError as Exception);
                            this.SetTemplateAndData(_errorPresenter, template, null, this.LastError as Exception);
                        }
                        break;
                    case AsyncValueDataState.Empty:
                        this.SetTemplateAndData(_emptyPresenter, this.EmptyTemplate ?? this.ValueTemplate, null);
                        break;
                    case AsyncValueDataState.Waiting:
                        // Waiting
                        this.SetTemplateAndData(_waitingPresenter, this.WaitingTemplate);
                        break;
                }

                // Animation of the controls
                if (this.IsAnimationDisabled)
                {
                    switch (state)
                    {
                        case AsyncValueDataState.Waiting:
                            SetVisibility(_waitingPresenter, Visibility.Visible);
                            SetVisibility(_emptyPresenter, Visibility.Collapsed);
                            SetVisibility(_errorPresenter, Visibility.Collapsed);
                            SetVisibility(_refreshingPresenter, Visibility.Collapsed);
                            SetVisibility(_valuePresenter, Visibility.Collapsed);
                            break;

                        case AsyncValueDataState.Refreshing:
                            if (this.UseRefreshingState)
                            {
                                SetVisibility(_refreshingPresenter, Visibility.Visible);
                                SetVisibility(_valuePresenter, Visibility.Collapsed);
                                SetVisibility(_errorPresenter, Visibility.Collapsed);
                                SetVisibility(_emptyPresenter, Visibility.Collapsed);
                            }
                            else
                            {
                                SetVisibility(_refreshingPresenter, Visibility.Collapsed);
                                SetVisibility(_valuePresenter, previousState == AsyncValueDataState.Empty || previousState == AsyncValueDataState.Error ? Visibility.Collapsed : Visibility.Visible);
                                SetVisibility(_errorPresenter, previousState == AsyncValueDataState.Error ? Visibility.Visible : Visibility.Collapsed);
                                SetVisibility(_emptyPresenter, previousState == AsyncValueDataState.Empty ? Visibility.Visible : Visibility.Collapsed);
                            }
                            SetVisibility(_waitingPresenter, Visibility.Collapsed);
                            break;

                        case AsyncValueDataState.ValuePresent:
                            SetVisibility(_valuePresenter, Visibility.Visible);
                            SetVisibility(_refreshingPresenter, Visibility.Collapsed);
                            SetVisibility(_errorPresenter, Visibility.Collapsed);
                            SetVisibility(_emptyPresenter, Visibility.Collapsed);
                            SetVisibility(_waitingPresenter, Visibility.Collapsed);
                            break;

                        case AsyncValueDataState.Error:
                            SetVisibility(_errorPresenter, Visibility.Visible);
                            SetVisibility(_refreshingPresenter, Visibility.Collapsed);
                            SetVisibility(_valuePresenter, Visibility.Collapsed);
                            SetVisibility(_emptyPresenter, Visibility.Collapsed);
                            SetVisibility(_waitingPresenter, Visibility.Collapsed);
                            break;

                        case AsyncValueDataState.Empty:
                            SetVisibility(_emptyPresenter, Visibility.Visible);
                            SetVisibility(_errorPresenter, Visibility.Collapsed);
                            SetVisibility(_refreshingPresenter, Visibility.Collapsed);
                            SetVisibility(_valuePresenter, Visibility.Collapsed);
                            SetVisibility(_waitingPresenter, Visibility.Collapsed);
                            break;
                    }
                }
                else
                {
                    throw new NotSupportedException("VisualStateManager is not supported on this platform");
                }
            }
            finally
            {
                _updatingDataState = false;
            }
        }

		private DataTemplate _lastSelectedValueTemplate;

        /// <summary>
        /// Apply the new DataTemplate on the value presenter, but tells SetTemplateAndData that it should force to turn the mustReapplyTemplate flag to true if
        /// the template has changed. This is used when updating the DataState property.
        /// </summary>
        private void ApplyValueTemplate()
        {
            // There is not template selector, we simply apply the ValueTemplate
            if (this.ValueTemplateSelector == null)
            {
                this.SetTemplateAndData(_valuePresenter, this.ValueTemplate, this.LastValue);
                return;
            }

            // There is a selector on our hands; we ask for the correct template to apply so we know
            // if we need to regenerate it, or if we just need to update the data context of the current template
            var newTemplate = this.ValueTemplateSelector.SelectTemplate(this.LastValue);
            var forceNewTemplate = !ReferenceEquals(newTemplate, _lastSelectedValueTemplate);
            _lastSelectedValueTemplate = newTemplate;

            this.SetTemplateAndData(_valuePresenter, newTemplate, this.LastValue, mustReapplyTemplate: forceNewTemplate);
        }

        private void SetVisibility(ContentPresenter presenter, Visibility visibility)
        {
            if (presenter.Visibility != visibility)
            {
                presenter.Visibility = visibility;
            }
        }

        /// <summary>
        ///    Set DataTemplate, DataContext and all for the specified presenter (based on the state that we want to show)
        ///    Skip all if the template has not changed
        /// </summary>
        private void SetTemplateAndData(ContentPresenter presenter, DataTemplate template, object data = null,
            Exception error = null, bool mustReapplyTemplate = false)
        {
            if (template == null)
            {
                presenter.Content = null;
                return;
            }

            this.SetDataContext(data, error);

            // While the AsyncValuepresenter must choose a different template when the DataState is changed, it also need to recycle the template when
            // the template has changed OR WHEN HE ASKS TO.
            var elem = presenter.Content as IFrameworkElement;
            if (elem != null)
            {
                elem.DataContext = _contextData;
                if (!mustReapplyTemplate && (presenter.Visibility == Visibility.Visible || this.CanReuseValueTemplateOnDataChanged))
                {
                    return;
                }
            }

            elem = template.LoadContent() as IFrameworkElement;
            if (elem != null)
            {
                // Decorate the value
                if (presenter == this._valuePresenter && this.ValueControlDecorator != null)
                {
                    elem = this.ValueControlDecorator.Decorate(elem);
                }

                if (presenter == this._valuePresenter || presenter == this._errorPresenter || presenter == this._emptyPresenter)
                {
                    if (this.PreserveLastValueWidth || this.PreserveLastValueHeight)
                    {
						_preservedSizeSubscription.Disposable = Observable.Timer(TimeSpan.FromMilliseconds(250), _scheduler())
							.AsAsyncValue()
							.AsAsyncValue()
							.Subscribe(_ =>
                                {
                                    ClearPreservedSize(FrameworkElement.MinWidthProperty);
                                    ClearPreservedSize(FrameworkElement.MinHeightProperty);
                                },
                            err =>
                            {
                                ClearPreservedSize(FrameworkElement.MinWidthProperty);
                                ClearPreservedSize(FrameworkElement.MinHeightProperty);
                                this.Log().Error("Error in the PreserveLastValueWidth/Height new content subscription. AVVM", null);
                            });
					}
                }
				
                elem.DataContext = _contextData;
                presenter.Content = elem;
            }
        }

		private bool SetDataContext(object data, Exception error)
		{
		    if (_contextData == null)
		    {
		        _contextData = new DataContextValue();
		        _contextData.Presenter = this;
		    }

            if (CanUpdate(_contextData.Data, data) || error != null)
			{
				// There is two important concepts here: 
				//	- If we don't replace the parent, the new content will be informed because of the DataContext change of the parent
				//	- If we don't update the child in the case of a refresh of the same data without change in the dataContext, 
				//		the new value will not be executed because we prevent a DataContext change of "data".
				// So, the most important thing here is NOT to change the DataContext if the data does not change.
				_contextData.Parent = this.DataContext;
				_contextData.Data = data;
				_contextData.Error = error;
				return true;
			}

			return false;
		}

        private bool CanUpdate(object existing, object newData)
        {
            if (existing == null) return true;
            var enumerableA = existing as IEnumerable;
            var enumerableB = newData as IEnumerable;
            if (enumerableA != null && enumerableB != null)
            {
                return !enumerableA.Equality()
                    .Equal(enumerableB,
                        (l, r) => l.SelectOrDefault(a => a.Equals(r)));
            }
            return !existing.Equals(newData);
        }

        private void ClearPreservedSize(DependencyProperty sizeProperty)
        {
            if (_valuePresenter != null)
            {
                this._valuePresenter.ClearValue(sizeProperty);
                this._refreshingPresenter.ClearValue(sizeProperty);
                this._waitingPresenter.ClearValue(sizeProperty);
                this._errorPresenter.ClearValue(sizeProperty);
                this._emptyPresenter.ClearValue(sizeProperty);
            }
        }

        private void SetPreservedSize(DependencyProperty sizeProperty, double preservedSize)
        {
            if (_valuePresenter != null)
            {
                this._valuePresenter.SetValue(sizeProperty, preservedSize);
                this._refreshingPresenter.SetValue(sizeProperty, preservedSize);
                this._waitingPresenter.SetValue(sizeProperty, preservedSize);
                this._errorPresenter.SetValue(sizeProperty, preservedSize);
                this._emptyPresenter.SetValue(sizeProperty, preservedSize);
            }
        }
    }
}
