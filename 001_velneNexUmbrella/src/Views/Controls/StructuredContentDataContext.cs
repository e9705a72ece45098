/*
 * Keeps each bindable property of one field in a single dictionary keyed by property name, and
 * raises PropertyChanged on every write. The constructor subscribes to the field's validation
 * results, enabled state and the index source. For readable fields it also subscribes to the
 * reference, the values and the optional contextual command. Writes to Value go back to a writable
 * field unless they came from the field's own value stream. Every subscription is collected so
 * that Dispose ends them all together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.PageState;
using velneNex.Umbrella.Presentation.StructuredContent;
using velneNex.Umbrella.Presentation.StructuredContent.Fields;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	/// A binding context that allows to extract field properties and observes any validation errors.
	/// </summary>
	[Windows.UI.Xaml.Data.Bindable]
	public sealed class StructuredContentDataContext : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// These strings are both the dictionary keys and the names raised in PropertyChanged, so
		/// each must match its public property name; SetValue compares against ValueProperty to
		/// decide on write-back.
		/// </summary>
		private string IndexProperty = "Index";
		private string LabelProperty = "Label";
		private string ValueProperty = "Value";
		private string ReferenceProperty = "Reference";
		private string IsEnabledProperty = "IsEnabled";
		private string WarningsProperty = "Warnings";
		private string WarningProperty = "Warning";
		private string ContextualCommandProperty = "ContextualCommand";
		private string ErrorsProperty = "Errors";
		private string ErrorProperty = "Error";
		private Dictionary<string, object> _values = new Dictionary<string, object>();
		/// <summary>
		/// True only while a value from the field's Values stream is being assigned, so
		/// OnValueChanged does not send that value back through SetNewValue.
		/// </summary>
		private bool _isUpdating;
		/// <summary>
		/// The validation level source is built only when the view first reads ValidationState, and
		/// is then added to _subscriptions.
		/// </summary>
		private Lazy<EnumObservableSource<RuleResultLevel>> _validationState;
		/// <summary>
		/// The 4 is only the initial capacity; every subscription made here is added to this,
		/// whatever its count.
		/// </summary>
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable(4);
		private readonly SerialDisposable _valuesSubscription = new SerialDisposable();
		private readonly IScheduler _dispatcherScheduler;

		internal StructuredContentDataContext(IContentFieldBase field, IScheduler dispatcherScheduler, IObservable<Tuple<double, double>> indexSource, IObservable<ICommand> contextualCommand = null)
		{
			_dispatcherScheduler = dispatcherScheduler;

			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			Field = field
				.Validation()
				.NotNull(nameof(field));

			#region Field kind

			// Fields that are not readable skip the reference, value and command subscriptions
			// below; only writable fields accept edits.
			IsField = field is IContentReadableField;
			IsReadOnly = !(field is IContentWritableField);

			#endregion

			#region Validation subscription

			// Read once; later changes to the field's label are not observed.
			Label = field.Label;

			SubscribeToValidationResults(field, dispatcherScheduler);

			#endregion

			#region Enability subscription
			if (field.Enability != null)
			{
				// Until the first value arrives, IsEnabled reads as true through its getter's
				// default.
				field
					.Enability
					.ObserveOnEventLoop(dispatcherScheduler)
					.SubscribeOn(Schedulers.Default)
					.Subscribe(v =>
					{
						this.IsEnabled = v;
					}, ex =>
					{
						this.Log().Error(ex);
					})
					.DisposeWith(_subscriptions);
			}
			#endregion

			#region Index subscription

			// Only Item2 becomes Index; Item1 is ignored, and this stream is not moved onto the
			// dispatcher scheduler.
			indexSource
				.Subscribe(x =>
				{
					this.Index = x.Item2;
				}, ex =>
				{
					this.Log().Error("Setting index", ex);
				})
				.DisposeWith(_subscriptions);

			#endregion

			// For non-readable fields, Value, Reference and ContextualCommand stay null.
			if (!IsField)
			{
				return;
			}

			#region Reference and Value subscription

			SubscribeToReferenceAnValue(field, dispatcherScheduler);

			#endregion

			#region Contextual command subscription

			SubscribeToContextualCommand(contextualCommand, dispatcherScheduler);

			#endregion
		}

		private void SubscribeToValidationResults(IContentFieldBase field, IScheduler dispatcherScheduler)
		{
			field
				.ValidationResult
				.ObserveOnEventLoop(dispatcherScheduler)
				.SubscribeOn(Schedulers.Default)
				.Subscribe(this.HandleValidationResults, ex =>
				{
					this.Log().Error(ex);
				})
				.DisposeWith(_subscriptions);

			_validationState = new Lazy<EnumObservableSource<RuleResultLevel>>(() =>
			{
				// Emits, for each result set, the highest Level among the trimmed results, with
				// MaxOrDefault giving the enum's default when the set is empty.
				return new EnumObservableSource<RuleResultLevel>(() =>
				{
					return field
						.ValidationResult
						.Select(vr => vr
							.Trim()
							.Select(x => x.Level)
							.MaxOrDefault())
					;
				}, _dispatcherScheduler)
					.DisposeWith(_subscriptions);
			});
		}

		private void SubscribeToReferenceAnValue(
			IContentFieldBase field,
			IScheduler dispatcherScheduler)
		{
			var readableField = (IContentReadableField)field;
			_valuesSubscription.DisposeWith(_subscriptions);
			// Each emitted reference sets Reference, then replaces the Values subscription, so
			// values start flowing only after the first reference.
			if (readableField.Reference != null)
			{
				readableField
					.Reference
					.ObserveOnEventLoop(dispatcherScheduler)
					.SubscribeOn(Schedulers.Default)
					.Subscribe(v =>
					{
						Reference = v;
						this.SubscribeToValues(readableField, dispatcherScheduler);
					}, ex =>
					{
						this.Log().Error(ex);
					})
					.DisposeWith(_subscriptions);

				return;
			}

			// Without a reference stream, values are observed at once.
			this.SubscribeToValues(readableField, dispatcherScheduler);
		}

		private void SubscribeToValues(IContentReadableField readableField, IScheduler dispatcherScheduler)
		{
			_valuesSubscription.Disposable = readableField
				.Values
				.ObserveOnEventLoop(dispatcherScheduler)
				.SubscribeOn(Schedulers.Default)
				.Subscribe(v =>
				{
					// The flag brackets the assignment, and finally clears it even if a
					// PropertyChanged handler throws, so later user edits are not blocked.
					_isUpdating = true;
					try
					{
						Value = v;
					}
					finally
					{
						_isUpdating = false;
					}
				}, ex =>
				{
					this.Log().Error(ex);
				});
		}

		private void SubscribeToContextualCommand(
			IObservable<ICommand> contextualCommand,
			IScheduler dispatcherScheduler)
		{
			// The command is optional; when it is absent, ContextualCommand stays null.
			if (contextualCommand != null)
			{
				contextualCommand
					.ObserveOn(dispatcherScheduler)
					.Subscribe(v =>
					{
						this.ContextualCommand = v;
					}, ex =>
					{
						this.Log().Error(ex);
					})
					.DisposeWith(_subscriptions);
			}
		}

		private void HandleValidationResults(IRuleValidationResult[] ruleValidationResults)
		{
			// Only results with the matching level and a non-blank message count; for example,
			// error messages "A" and "B" give Errors {"A","B"} and Error "A, B", while none give
			// an empty array and an empty string.
			this.Errors = ruleValidationResults.Trim()
				.Where(r => r.Level == RuleResultLevel.Error && !string.IsNullOrWhiteSpace(r.Message))
				.Select(r => r.Message)
				.ToArray();
			this.Error = string.Join(", ", this.Errors);

			this.Warnings = ruleValidationResults.Trim()
				.Where(r => r.Level == RuleResultLevel.Warning && !string.IsNullOrWhiteSpace(r.Message))
				.Select(r => r.Message)
				.ToArray();
			this.Warning = string.Join(", ", this.Warnings);
		}

		#region Metadata

		public double Index
		{
			get
			{
				// Reads as 0 until the index source first emits.
				return (double)(this.GetValue(IndexProperty) ?? 0d);
			}
			set
			{
				this.SetValue(IndexProperty, value);
			}
		}

		public string Label
		{
			get
			{
				return (string)this.GetValue(LabelProperty);
			}
			set
			{
				this.SetValue(LabelProperty, value);
			}
		}

		public IContentFieldBase Field { get; }

		public bool IsReadOnly { get; }

		public bool IsField { get; }

		public string Name
		{
			get
			{
				return this.Field?.Name;
			}
		}

		#endregion

		#region ReadableContentField

		public object Value
		{
			get
			{
				return this.GetValue(ValueProperty);
			}
			set
			{
				this.SetValue(ValueProperty, value);
			}
		}

		public object Reference
		{
			get
			{
				return this.GetValue(ReferenceProperty);
			}
			set
			{
				this.SetValue(ReferenceProperty, value);
			}
		}

		public IEnumObservableSource ValidationState
		{
			get
			{
				// The first read creates the lazy source and starts its subscription.
				return _validationState.Value;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return (bool)(this.GetValue(IsEnabledProperty) ?? true);
			}
			set
			{
				this.SetValue(IsEnabledProperty, value);
			}
		}

		public string[] Warnings
		{
			get
			{
				// Never null to the view: an empty array is returned until validation results
				// arrive.
				return (string[])(this.GetValue(WarningsProperty) ?? new string[0]);
			}
			set
			{
				this.SetValue(WarningsProperty, value);
			}
		}

		public string Warning
		{
			get
			{
				return (string)this.GetValue(WarningProperty);
			}
			set
			{
				this.SetValue(WarningProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the contextual command
		/// </summary>
		public ICommand ContextualCommand
		{
			get
			{
				return (ICommand)this.GetValue(ContextualCommandProperty);
			}
			set
			{
				this.SetValue(ContextualCommandProperty, value);
			}
		}

		public string[] Errors
		{
			get
			{
				return (string[])(this.GetValue(ErrorsProperty) ?? new string[0]);
			}
			set
			{
				this.SetValue(ErrorsProperty, value);
			}
		}

		public string Error
		{
			get
			{
				return (string)this.GetValue(ErrorProperty);
			}
			set
			{
				this.SetValue(ErrorProperty, value);
			}
		}

		#endregion

		#region Indexer support

		public object this[String key]
        {
            // Looks the key up in the field's CustomData, and returns null for a missing key
            // instead of throwing.
            get
            {
				IContentFieldBase field = this.Field;
				if (!field.CustomData.ContainsKey(key))
				{
					return null;
				}

				return field.CustomData[key];
			}
            set
            {
                // Bindings may write through the indexer; such writes are only logged and dropped.
                this.Log().Debug("The setter for the StructuredContentDataContext is not available. The value has been ignored.");
            }
        }

		#endregion

		#region Methods

		/// <summary>
		/// For example, a user edit of Value reaches SetNewValue, while a value pushed by the field
		/// arrives with _isUpdating set and is not echoed back.
		/// </summary>
		private void OnValueChanged(StructuredContentDataContext context, object value)
		{
			if (!context._isUpdating && !context.IsReadOnly)
			{
				((IContentWritableField)context.Field).SetNewValue(value);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void Dispose()
		{
			// This also disposes the validation state source, if ValidationState was read.
			_subscriptions.Dispose();
		}

		private object GetValue(string name)
		{
			return _values.GetValueOrDefault(name);
		}

		/// <summary>
		/// The value is stored and forwarded to the field before PropertyChanged is raised. The
		/// event fires on every write, even when the value is unchanged.
		/// </summary>
		private void SetValue(string name, object value)
		{
			_values[name] = value;
			if (name == this.ValueProperty)
			{
				this.OnValueChanged(this, value);
			}

			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
