#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Presentation.StructuredContent;
using velneNex.Umbrella.Presentation.StructuredContent.Fields;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using velneNex.Umbrella.Logging;
using Windows.UI.Xaml.Input;
using Android.Views;
using Uno.UI;

#endregion

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	///     Control that display a StructuredContent based on a DataTemplate system
	/// </summary>
	[TemplatePart(Name = PartContentControl, Type = typeof (ContentControl))]
	public class StructuredContentPresenter : Control
	{
		private const string PartContentControl = "PART_Root";

		#region Static/Attached Methods and Properties

		public static readonly DependencyProperty ContentPresenterControlProperty = DependencyProperty.RegisterAttached(
		                                                                                                                 "ContentPresenterControl",
		                                                                                                                 typeof (bool),
		                                                                                                                 typeof (
		                                                                                                                 StructuredContentPresenter),
		                                                                                                                 new PropertyMetadata(
		                                                                                                                                      false));

		public static readonly DependencyProperty ControlsAsValueProperty = DependencyProperty.RegisterAttached("ControlsAsValue",
		                                                                                                        typeof (bool),
		                                                                                                        typeof (
		                                                                                                        StructuredContentPresenter),
		                                                                                                        new PropertyMetadata(
		                                                                                                                             false));

		private static readonly DependencyProperty ListeningSubscriptionProperty =
			DependencyProperty.RegisterAttached("ListeningSubscription", typeof (IDisposable), typeof (StructuredContentPresenter), new PropertyMetadata(default(IDisposable)));

		private static readonly DependencyProperty IndexPositionsProperty =
			DependencyProperty.RegisterAttached("IndexPositions", typeof (ISubject<Tuple<double, double>>), typeof (StructuredContentPresenter), new PropertyMetadata(default(IDisposable)));

		/// <summary>
		///     Gets or sets the Source Data that need to be used as the DataContext for the generated UI
		///     This data must implement <see cref="IStructuredContentSource" />
		/// </summary>
		public IStructuredContentSource Source
		{
			get { return (IStructuredContentSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		/// <summary>Gets or sets the source.</summary>
		/// <value>The source.</value>
		/// <remarks>
		///     This property is necessary because it can notify of the changes of the ContentSource (which implements
		///     INotifyPropertyChanged)
		/// </remarks>
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof (object), typeof (StructuredContentPresenter),
		                                                                                       new PropertyMetadata(default(object), OnSourcePropertyChanged));

		public static readonly DependencyProperty PoolingEnabledProperty =
			DependencyProperty.Register("PoolingEnabled", typeof (bool), typeof (StructuredContentPresenter),
			                            new PropertyMetadata(true, (s, e) => ((StructuredContentPresenter)s)?.OnPoolingEnabledChanged(e)));

		/// <summary>Provides the default Locator that uses FindResource to find the correct DataTemplate</summary>
		/// <value>The data template locator default.</value>
		public static Func<string, DataTemplate> DataTemplateLocatorDefault { get; set; } = n => ResourceHelper.FindResource(n) as DataTemplate;

		private void InitializeDispatcher()
		{
			_dispatcherScheduler = UIThread.BatchedCurrent;
		}

		/// <summary>
		///     Gets or sets the Data template locator. This property allow to customize the way we locate the datatemplates
		///     that will be used for the content generation. Default : <see cref="DataTemplateLocatorDefault" />
		/// </summary>
		/// <value>The data template locator.</value>
		public Func<string, DataTemplate> DataTemplateLocator
		{
			get { return _dataTemplateLocator; }
			set
			{
				_dataTemplateLocator = value;
				_pool.DataTemplateLocator = value;
			}
		}

		/// <summary>
		///     Gets or sets a boolean that indicates whether template instances are pooled
		/// </summary>
		public bool PoolingEnabled
		{
			get { return (bool)GetValue(PoolingEnabledProperty); }
			set { SetValue(PoolingEnabledProperty, value); }
		}

		private void OnPoolingEnabledChanged(DependencyPropertyChangedEventArgs e)
		{
			_pool.Enabled = (bool)e.NewValue;
		}

		private static void SetListeningSubscription(object element, IDisposable value)
		{
			element.SetValue(ListeningSubscriptionProperty, value);
		}

		private static IDisposable GetListeningSubscription(object element)
		{
			return (IDisposable)element.GetValue(ListeningSubscriptionProperty);
		}

		private static void SetIndexPositions(object element, ISubject<Tuple<double, double>> value)
		{
			element.SetValue(IndexPositionsProperty, value);
		}

		private static ISubject<Tuple<double, double>> GetIndexPositions(object element)
		{
			return (ISubject<Tuple<double, double>>)element.GetValue(IndexPositionsProperty);
		}

		private static void OnSourcePropertyChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			var panel = d as StructuredContentPresenter;

			if (panel != null)
			{
				if (e.NewValue == null || e.NewValue != e.OldValue)
				{
					panel.Clear();
				}
				if (e.NewValue != null)
				{
					panel.Initialize();
				}
			}
		}

		public static void SetContentPresenterControl(object element, bool value)
		{
			element.SetValue(ContentPresenterControlProperty, value);
		}

		public static bool GetContentPresenterControl(object element)
		{
			return (bool)element.GetValue(ContentPresenterControlProperty);
		}

		public static void SetControlsAsValue(object element, bool value)
		{
			element.SetValue(ControlsAsValueProperty, value);
		}

		public static bool GetControlsAsValue(object element)
		{
			return (bool)element.GetValue(ControlsAsValueProperty);
		}

		#endregion

		private readonly StructuredContentTemplatePool _pool;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		private Func<string, DataTemplate> _dataTemplateLocator;
		private IScheduler _dispatcherScheduler;
		private bool _isInitialized;
		private ContentControl _root;

		public StructuredContentPresenter()
		{
			_pool = new StructuredContentTemplatePool(this);

			PartialInitialize();

			Unloaded += StructuredContentPresenter_Unloaded;
		}

		private void PartialInitialize()
		{
			DataTemplateLocator = DataTemplateLocatorDefault;
			_pool.Enabled = PoolingEnabled;
		}

		private bool IsTemplateFileReady()
		{
			return DataTemplateLocator != null;
		}

		private void StructuredContentPresenter_Unloaded(object sender, RoutedEventArgs e)
		{
			if (DataContext == null)
			{
				Clear();
			}
		}

		protected override void OnDataContextChanged()
		{
			base.OnDataContextChanged();

			if (DataContext == null)
			{
				Clear();
			}
		}

		protected override void OnApplyTemplate()
		{
			_root = IFrameworkElementHelper.GetTemplateChild(this, PartContentControl) as ContentControl ?? new ContentControl();
			InitializeDispatcher();
			Initialize();
		}

		private void Clear()
		{
			_pool.ReleaseToPool();
			_subscriptions.Clear();
			_isInitialized = false;
		}

		private void Initialize()
		{
			if (_isInitialized)
			{
				return;
			}

			if (!IsTemplateFileReady() || Source == null || _root == null)
			{
				return;
			}

			GenerateStructure();
			_isInitialized = true;
		}

		private void GenerateStructure()
		{
			var indexSource = Observable.Return(Tuple.Create<double, double>(0, 1), Scheduler.Immediate);
			IFrameworkElement contentControl = GenerateField(Source.ContentRoot, indexSource);
			IDisposable rootSubscription = GetListeningSubscription(contentControl);
			if (rootSubscription != null)
			{
				_subscriptions.Add(rootSubscription);
			}

			_root.Content = contentControl;
			_pool.SetParent(contentControl, _root);
		}

		private IFrameworkElement GenerateGroup(IContentGroup group, IObservable<Tuple<double, double>> indexSource, out object valueContext)
		{
			// Generate group...
			IFrameworkElement groupControl = GenerateFieldContent(group);

			Panel groupPanel = null;
			IList<View> childrenControls;
			var groupSubscriptions = new CompositeDisposable(5);

			if (GetControlsAsValue(groupControl))
			{
				childrenControls = new ObservableCollection<View>();
				valueContext = childrenControls;
			}
			else
			{
				groupPanel = FindContentPresenter<Panel>(groupControl);
				if (groupPanel == null)
				{
					throw new InvalidOperationException("No panel found in template for group {0}. Try using the ControlsAsValue property instead.".InvariantCultureFormat(@group.Name));
				}

				childrenControls = groupPanel.Children;
				valueContext = null;
			}

            //// Generate group's children...
            //
            // -- Let's pretend that
            // [old] is the last content of the Children,
            // [new] the collection that we would like to have.
            //
            // Step 1: Compute which fiels have been removed and which have been inserted.
            //         => this allow a clean and simple removal and/or insertion of the required Views
            //            without the need to take care of possibly unsubscribed Views.
            //
            // Step 2: Reposition the remaining fields in "old", to match the order in New
            //         At this stage we have to compare the [old] and [new] item, and compare them as IEquatable<T>,
            //         which mean we it would be important to use a model that is IEquatable (as for example ObjectModel<T> does).
			group.ChildrenSource
				// First, observe both the group's Fields, and the [indexSource] to compute/determine the
				// position of the views based on the [indexSource] values (even if the overall fields didn't change)
				.CombineLatest(
					indexSource.DistinctUntilChanged(),
					(fields, indexes) => new {fields, indexes}) // the result of the function provided is the new observable struct
				.ObserveOn(_dispatcherScheduler)
				// Second, observer any changes in either the fields or the indexes, whenever a changed occurs
				.Aggregate(
					new List<IContentFieldBase>(5), // the current fields (is an empty set on the first execution)
					(currentFields, x) =>
					{
						var newFields = x.fields;
						var newIndexes = x.indexes;

						// Fist, let's compute the IndexPosition get apply to each children
						double start = newIndexes.Item1;
						double step = (newIndexes.Item2 - start) / (newFields.Length + 1);

						// Second, let's compute the fields that need to be added or removed from the current children collection
						// These are specialized collections (based on LINQ Except/Intersect arithmetic, specific to [newFields] and [currentFields]).
						IContentFieldBase[] deletedFields = currentFields.Except(newFields).ToArray();
						IContentFieldBase[] insertedFields = newFields.Except(currentFields).ToArray();

						// Third, Loop on the deleted fields
						foreach (IContentFieldBase field in deletedFields)
						{
							int oldIndex = currentFields.IndexOf(field); // Locate the children that needs to be removed
							View oldControl = childrenControls[oldIndex];

							childrenControls.RemoveAt(oldIndex); // Remove children from UI
							currentFields.RemoveAt(oldIndex); // Remove children from the current fields collection

							IDisposable oldSubscription = GetListeningSubscription(oldControl); // Release the subscription of the removed control
							if (oldSubscription != null && groupSubscriptions.Contains(oldSubscription))
							{
								groupSubscriptions.Remove(oldSubscription);
							}
							GetIndexPositions(oldControl).Maybe(s => (s as IDisposable)?.Dispose());
							_pool.ReleaseTemplateInstance(oldControl);
						}

						// Fourth, Loop on the inserted Fields
						foreach (IContentFieldBase field in insertedFields)
						{
							int index = newFields.IndexOf(field); // Locate the proper new index of the new item
							var source = new ReplayOneSubject<Tuple<double, double>>(Scheduler.Immediate);

							currentFields.Insert(index, field); // Insert the new item to the current collection
							IFrameworkElement generatedChild = GenerateField(field, source); // Generate the UI for the new item...
							childrenControls.Insert(index, generatedChild as View); // Insert new child to the current UI children collection
							_pool.SetParent(generatedChild, groupPanel);
							IDisposable newSubscription = GetListeningSubscription(generatedChild);
							if (newSubscription != null)
							{
								groupSubscriptions.Add(newSubscription);
							}

							SetIndexPositions(generatedChild, source);
						}

						// Fiveth, Loop on the fields the already exist in the [newFields] and [currentFields],
						//         reorder the UI controls to match [newFields] and update their index sources
						for (int i = 0; i < currentFields.Count; i++)
						{
							IContentFieldBase currentItem = currentFields[i];
							IContentFieldBase newItem = newFields[i];

							var begin = start + (i * step);
							var itemIndexSource = Tuple.Create(begin, begin + step);

							if (currentItem.Equals(newItem))
							{
								// This item stay at the same position, thus only update it's index source
								var indexChanged = (IObserver<Tuple<double, double>>)GetIndexPositions(childrenControls[i]);
								if (indexChanged == null)
								{
									throw new InvalidOperationException("Unable to find IndexPosition Subject.");
								}
								indexChanged.OnNext(itemIndexSource);
							}
							else
							{
								// This item will move from the Old index to the New index

								// Move UI control from the current instance of children UI collection
								int oldIndex = currentFields.IndexOf(newItem);

								View oldControl = childrenControls[oldIndex];
								childrenControls.RemoveAt(oldIndex);
								childrenControls.Insert(i, oldControl);

								// Move Fields
								IContentFieldBase oldField = currentFields[oldIndex];
								currentFields.RemoveAt(oldIndex);
								currentFields.Insert(i, oldField);

								// Update the index source of the current UI control.
								var indexChanged = (IObserver<Tuple<double, double>>)GetIndexPositions(oldControl);
								if (indexChanged == null)
								{
									throw new InvalidOperationException("Unable to find IndexPosition Subject.");
								}
								indexChanged.OnNext(itemIndexSource);
							}
						}

						// The latest [currentFields] instance now contain the exact same IContentFieldBase objects
						// as [newFields]
						return currentFields;
					})
				.Subscribe(
					_ => { }, // nothing to do onNext, since everything already taken care of in the other observer.
					ex =>
					{
						this.Log().Error(ex);
					})
				.DisposeWith(groupSubscriptions);

			if (groupSubscriptions.Any())
			{
				SetListeningSubscription(groupControl, groupSubscriptions);
			}
			return groupControl;
		}


		/// <summary>
		///     Gets the first presenter of the specified control.
		/// </summary>
		/// <typeparam name="T">The type of the ContentPresenter</typeparam>
		/// <param name="control">The control.</param>
		/// <returns>The presenter of the specified control, or null if non has been set.</returns>
		private T FindContentPresenter<T>(IFrameworkElement control) where T : class, IFrameworkElement
		{
			T fallback = default(T);

            var childControlEnumerator = (control as ViewGroup)
                ?.EnumerateAllChildren(v => v is T, 20)
                ?.OfType<T>();

			foreach (var view in childControlEnumerator.Safe())
			{
				// Look for control "pre-tagged" as ContenPresenter
				if (GetContentPresenterControl(view as View))
				{
					return view;
				}
				fallback = view;
			}

			if (fallback == null)// Or if no ContentPresenter was found...
			{
				var contentControl = control as ContentControl;   // Is actual control a control with a Content?
				if (contentControl != null)
				{
					fallback = contentControl.Content as T;	  // Is there any T in the Content of the control?
				}
			}

			return control as T ?? fallback;			  // Is control actually a T? Or has a presenter been found?
		}

		private void DisposeView(View control)
		{
			try
			{
				if (control is IDisposable)
				{
					control.Dispose();
				}
			}
			catch (Exception ex)
			{
				this.Log().ErrorFormat("Failed to dispose view", ex);
			}
		}

		private T FindContentPresenter<T>(IFrameworkElement control, IEnumerable<T> children) where T : class, IFrameworkElement
		{
			T fallback = default(T);
			foreach (var child in children)
			{
				// Look for control "pre-tagged" as ContenPresenter
				if (GetContentPresenterControl(child))
				{
					return child;
				}
				fallback = child;
			}

			// Or if no ContentPresenter was found...
			return control as T // Is actual control a T?
										  ?? fallback; // Or has a presenter been found?
		}

		private IFrameworkElement GenerateField(IContentFieldBase field, IObservable<Tuple<double, double>> indexSource)
		{
			IFrameworkElement result; // The UI element for the current field
			StructuredContentDataContext fieldDataContext; // The datacontext of the UI element for the current field

			var group = field as IContentGroup;
			if (group != null)
			{
				object valueContext;
				// Generate the Reference UI element
				result = GenerateGroup(group, indexSource, out valueContext);

				// Generate the Reference DataContext element
				fieldDataContext = new StructuredContentDataContext(@group, _dispatcherScheduler, indexSource, null)
					.DisposeWith(_subscriptions);

				fieldDataContext.Value = valueContext;
			}
			else
			{
				var singleField = field as IContentReadableField;
				if (singleField == null)
				{
					throw new InvalidOperationException("Unknown field type.");
				}

				result = GenerateFieldContent(singleField);
				result.Name = field.Name;

				// Generate the Reference DataContext element
				IObservable<ICommand> contextualCommand = GetContextualCommand(result, singleField, indexSource);
				fieldDataContext = new StructuredContentDataContext(field, _dispatcherScheduler, indexSource, contextualCommand)
					.DisposeWith(_subscriptions);
			}

			if (field.Definition != null && field.Definition.Containers.Any())
			{
				result = field.Definition.Containers.Aggregate(result, (current, containerName) => GenerateContainer(containerName, current));
			}

			// Set the DataContext on the UI element
			result.DataContext = fieldDataContext;

			return result;
		}

		private IObservable<ICommand> GetContextualCommand(IFrameworkElement control, IContentReadableField singleField, IObservable<Tuple<double, double>> indexSource)
		{
			return singleField.ContextualCommand ?? GetDefaultContextualCommand(control, singleField, indexSource);
		}

		public ICommand _defaultContextualCommand;
		private ICommand GetOrCreateDefaultContextualCommand(IFrameworkElement control, IContentReadableField singleField, IObservable<Tuple<double, double>> indexSource)
		{
			if (_defaultContextualCommand == null)
			{
				_defaultContextualCommand = new DelegateCommand(() => FocusManager.TryMoveFocus(FocusNavigationDirection.Next));
			}

			return _defaultContextualCommand;
		}

		private IObservable<ICommand> GetDefaultContextualCommand(IFrameworkElement control, IContentReadableField singleField, IObservable<Tuple<double, double>> indexSource)
		{
			return Observable.Return(GetOrCreateDefaultContextualCommand(control, singleField, indexSource));
		}

		private IFrameworkElement GenerateContainer(string containerName, IFrameworkElement innerControl)
		{
			IFrameworkElement result = _pool.GenerateContentFromTemplate(containerName);

			var presenter = FindContentPresenter<ContentPresenter>(result);
			if (presenter != null)
			{
				presenter.Content = innerControl;
				_pool.SetParent(innerControl, presenter);
			}
			else
			{
				// Support a container with a ContentControl instead of a ContentPresenter
				var control = FindContentPresenter<ContentControl>(result);
				if (control != null)
				{
					control.Content = innerControl;
					_pool.SetParent(innerControl, control);
				}
				else
				{
					throw new InvalidOperationException("No ContentPresenter or ContentControl found in template for container " + containerName);
				}
			}

			return result;
		}

		private IFrameworkElement GenerateFieldContent(IContentFieldBase field)
		{
			if (field == null || field.Definition == null)
			{
				throw new InvalidOperationException("Field Template is null for field " + field);
			}

			string templateName = field.Definition.TemplateName;
			if (string.IsNullOrEmpty(templateName))
			{
				var singleField = field as IContentReadableField;
				if (singleField != null)
				{
					templateName = singleField.Type.FullName;
				}
				else
				{
					throw new InvalidOperationException("Field " + field + " needs a template name");
				}
			}

			return _pool.GenerateContentFromTemplate(templateName);
		}
	}
}
