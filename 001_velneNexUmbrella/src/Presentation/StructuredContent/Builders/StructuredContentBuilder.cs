/*
 * Builds a live tree of content nodes (groups, sub-forms, lists, read-only and writable fields)
 * from the builder hierarchy and publishes it on the source property as one ContentSource. Build
 * adds a source-controlled on/off flag to the root's enablement and creates the root ContentGroup.
 * That group turns each child builder into a node that is rebuilt whenever the child's visibility
 * stream emits. Groups collect their children's rule results into one throttled stream, or
 * validate on demand by awaiting every child. Root group, source and enablement subject are tied
 * to the host view model's Subscriptions for disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.StructuredContent.Fields;
using velneNex.Umbrella.Builder;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Observables;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	internal partial class StructuredContentBuilder : StructuredContentGroupBuilder, IStructuredContentBuilder
	{
		#region ContentSource (Class)

		/// <summary>
		/// Root handle given to consumers: the content tree plus a switch that feeds the enablement
		/// subject created in Build.
		/// </summary>
		private class ContentSource : IStructuredContentSource, IDisposable
		{
			private readonly IObserver<bool> _enabilityObserver;
			private bool _isDisposed;

			public ContentSource(IContentGroup contentRoot, IObserver<bool> enabilityObserver)
			{
				_enabilityObserver = enabilityObserver;
				ContentRoot = contentRoot;
			}

			public IContentGroup ContentRoot { get; private set; }

			public void SetEnability(bool isEnable)
			{
				// After Dispose, calls are dropped rather than forwarded; the observer itself is
				// not completed here.
				if (!_isDisposed)
				{
					_enabilityObserver.OnNext(isEnable);
				}
			}

			public void Dispose()
			{
				_isDisposed = true;
			}
		}

		#endregion

		#region ContentDefinition (Class)

		/// <summary>
		/// Template name plus container names ordered by ascending Priority. For example,
		/// containers B(2) and A(1) give Containers = ["A", "B"].
		/// </summary>
		private class ContentDefinition : IContentDefinition
		{
			/// <summary>
			/// Shared instance with no template and no containers, used when a node declares
			/// neither.
			/// </summary>
			internal static readonly ContentDefinition Empty = new ContentDefinition(null, new StructuredContentContainerDefinition[0]);

			public ContentDefinition(string templateName, IEnumerable<StructuredContentContainerDefinition> containers)
			{
				TemplateName = templateName;
				Containers =
					containers == null
						? new string[0]
						: containers.OrderBy(x => x.Priority).Select(x => x.Name).ToArray();
			}

			public string TemplateName { get; private set; }

			public string[] Containers { get; private set; }

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Content[{0}]", TemplateName);
			}
		}

		#endregion

		#region ContentReadOnlyField (Class)

		[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Memory is released in Value and Reference subjects.")]
		internal class ContentReadOnlyField : IContentReadableField
		{
			private static readonly IRuleValidationResult[] EmptyResults = new IRuleValidationResult[0];

			public ContentReadOnlyField(IStructuredContentFieldBuilder builder)
			{
				Name = builder.Name;
				Label = builder.Label;
				Enability = builder.ComputeHierarchicalEnability();

				AllValues = builder.Property.Value.Select(x => x.Value);

				// Defer gives every subscriber its own isFirst flag. The first message always
				// passes so the subscriber gets the current value. Later messages whose Source is
				// this field are dropped, so a writable field does not hear back its own
				// SetNewValue. AllValues above keeps those echoes.
				Values = Observable.Defer(() =>
				{
					var isFirst = true;

					return builder.Property.Value
						.Where(x => isFirst || x.Source != this)
						.Do(_ => isFirst = false)
						.Select(x => x.Value);
				});

				Type = builder.DataType;
				// A field with no command of its own inherits its owner's command.
				ContextualCommand = builder.ContextualCommand ?? builder.Owner.ContextualCommand;
				Reference = builder.ReferenceDataSource;
				CustomData = builder.CustomData;

				// The builder must be a StructuredContentItemBuilder, or this cast throws.
				var conainers = ((StructuredContentItemBuilder)builder).GetContainers();
				// Unlike groups, a field gets a real definition when it has containers but no
				// template name.
				if (string.IsNullOrEmpty(builder.TemplateName)
				    && !conainers.Any())
				{
					Definition = ContentDefinition.Empty;
				}
				else
				{
					Definition = new ContentDefinition(builder.TemplateName, conainers);
				}
			}

			public string Name { get; private set; }

			public string Label { get; private set; }

			public IContentDefinition Definition { get; private set; }

			public IObservable<bool> Enability { get; private set; }

			public IDictionary<string, object> CustomData { get; private set; }

			/// <summary>
			/// Read-only fields carry no rules, so they report a single empty result.
			/// </summary>
			public virtual IObservable<IRuleValidationResult[]> ValidationResult
			{
				get { return Observable.Return(EmptyResults, Schedulers.Default); }
			}

			public virtual async Task<IRuleValidationResult[]> ValidateRulesAndGetResults(CancellationToken ct, bool forced = false)
			{
				return EmptyResults;
			}

			public IObservable<object> Values { get; private set; }

			public IObservable<object> AllValues { get; private set; }

			public IObservable<object> Reference { get; private set; }

			public Type Type { get; private set; }

			public IObservable<ICommand> ContextualCommand { get; private set; }

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "[{0}]<{1}>", Name, Type);
			}
		}

		#endregion

		#region ContentField (Class)

		internal class ContentField : ContentReadOnlyField, IContentWritableField
		{
			private readonly IDynamicProperty _property;
			private readonly IRule[] _rules;

			public ContentField(IStructuredContentFieldBuilder builder)
				: base(builder)
			{
				_property = builder.Property;
				// Rules are copied once here, so rules added to the builder later are not
				// validated.
				_rules = builder.Rules.ToArray();
			}

			public void SetNewValue(object value)
			{
				// Tagging the message with this field as Source is what lets Values filter the
				// echo out.
				_property.Value.OnNext(new PropertyChangedMessage(this, value));
			}

			private static readonly IObservable<IRuleValidationResult[]> EmptyValidationResult = Observable.Return(new IRuleValidationResult[0], Scheduler.Immediate);

			public override IObservable<IRuleValidationResult[]> ValidationResult
			{
				get
				{
					// Without this, CombineLatest over no rules would have nothing to combine. The
					// empty case instead emits one empty array at once.
					if (!_rules.Any())
					{
						return EmptyValidationResult;
					}
					// Emits only after every rule has produced a result, then again on each later
					// change. Results are in rule order.
					return _rules
						.Select(r => r.ObserveResult())
						.CombineLatest()
						.Select(r => r.ToArray());
				}
			}

			public override async Task<IRuleValidationResult[]> ValidateRulesAndGetResults(CancellationToken ct, bool forced = false)
			{
				// All rules validate concurrently. The array holds one result per rule, in rule
				// order.
				return await Task.WhenAll(_rules.Select(r => r.Validate(ct, forced)));
			}
		}

		#endregion

		#region ContentGroupBase (Class)

		private class ContentGroupBase : IContentGroup
		{
			private static readonly IRuleValidationResult[] EmptyResults = new IRuleValidationResult[0];
			private readonly ReplayOneSubject<IRuleValidationResult[]> _validationResult;
			/// <summary>
			/// Replays the latest children array to late subscribers. Derived groups fill it after
			/// this constructor has already subscribed to it.
			/// </summary>
			protected readonly ReplayOneSubject<IContentFieldBase[]> _childrenSource;
			private readonly IDisposable _validationSubscription;

			protected ContentGroupBase(IStructuredContentItemBuilder builder,
				IEnumerable<StructuredContentContainerDefinition> containers)
			{
				Name = builder.Name;
				Label = builder.Label;
				// Only a template name yields a definition here; containers alone are ignored.
				Definition = string.IsNullOrEmpty(builder.TemplateName)
					? ContentDefinition.Empty
					: new ContentDefinition(builder.TemplateName, containers);
				CustomData = builder.CustomData;

				Enability = builder.ComputeHierarchicalEnability();
				_validationResult = new ReplayOneSubject<IRuleValidationResult[]>(Scheduler.Immediate);
				_childrenSource = new ReplayOneSubject<IContentFieldBase[]>(Scheduler.Immediate);

				// For each new children array, combines every child's ValidationResult and
				// flattens them into one array. A group with no children emits an empty array
				// directly. Errors are logged, not rethrown, and the stream then stops feeding
				// _validationResult.
				_validationSubscription = ChildrenSource
					.SelectManyDisposePrevious(children =>
						{
							if (!children.Any())
							{
								return Observable.Return(new IRuleValidationResult[0], Scheduler.Immediate);
							}

							return children.Select(x =>
							{
								return x.ValidationResult;
							})
							.CombineLatest()
							.Select(x =>
							{
								return x.SelectMany(y => y).ToArray();
							});
						})
					.Throttle(TimeSpan.FromMilliseconds(15), Schedulers.Default) // Throttle to lower down cost of Validation on a group
					.Subscribe(x => _validationResult.OnNext(x), ex => this.Log().Error(ex));
			}

			public string Name { get; private set; }

			public string Label { get; private set; }

			public IContentDefinition Definition { get; private set; }

			public IObservable<bool> Enability { get; private set; }

			public IDictionary<string, object> CustomData { get; private set; }

			public IObservable<IRuleValidationResult[]> ValidationResult
			{
				get { return _validationResult; }
			}

			public IObservable<IContentFieldBase[]> ChildrenSource
			{
				get { return _childrenSource; }
			}

			public async Task<IRuleValidationResult[]> ValidateRulesAndGetResults(CancellationToken ct, bool forced = false)
			{
				this.Log().WarnFormat("{0}: ValidateRulesAndGetResults()", this);

				// Uses the children array current at call time; nodes that appear later are not
				// validated by this call.
				var children = await ChildrenSource.FirstAsync(ct);
				if (children.None())
				{
					this.Log().WarnFormat("{0}: No Children, returning SUCCESS", this);
					return EmptyResults;
				}

				this.Log().WarnFormat("{0}: Validating inner rules for {1} children", this, children.Length);
				// Children validate concurrently; nested groups recurse through this same method.
				var tasks = children.Select(c => c.ValidateRulesAndGetResults(ct, forced));
				var all = await Task.WhenAll(tasks.ToArray());
				return all.SelectMany(x => x).Trim().ToArray();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, GetType().Name + "[{0}]", Name);
			}

			public virtual void Dispose()
			{
				// The children source goes first so no new children array starts another round of
				// combining while the validation pipeline is shut down.
				_childrenSource.Dispose();
				_validationSubscription.Dispose();
				_validationResult.Dispose();
			}
		}

		#endregion

		#region ContentGroup (Class)

		private class ContentGroup : ContentGroupBase
		{
			private readonly IDisposable _subscription;
			private IContentFieldBase[] _currentChildren;

			/// <summary>
			/// Each child builder becomes an observable node. CombineLatest emits the full children
			/// array only once every child has produced a node, and again whenever any child is
			/// rebuilt.
			/// </summary>
			internal ContentGroup(IStructuredContentGroupBuilder builder,
				IEnumerable<StructuredContentContainerDefinition> containers)
				: base(builder, containers)
			{
				var children = builder.Children;
				if (children.Any())
				{
					_subscription = children
						.Select(BuildChild)
						.CombineLatest()
						.Select(x => x.Trim().ToArray())
						.Do(x => _currentChildren = x)
						.Subscribe(_childrenSource);
				}
				else
				{
					// With no child builders there is nothing to combine. The empty array is
					// pushed directly so ChildrenSource, and the group validation built on it, get
					// a value.
					_childrenSource.OnNext(new IContentFieldBase[0]);
					_subscription = Disposable.Empty;
				}
			}

			private IObservable<IContentFieldBase> BuildChild(IStructuredContentItemBuilder builder)
			{
				// A child without a visibility source counts as always visible. Each true value
				// builds a fresh node; a false value yields null.
				return (builder.VisibilitySource ?? Observable.Return(true, Scheduler.Immediate))
					.Select(isVisible =>
					{
						if (!isVisible)
						{
							return null;
						}
						// Writes the resolved values back into the builder: read-only falls back
						// to the owner, then to false. Enablement falls back to the owner's
						// source. Later rebuilds reuse these values.
						builder.IsReadonly = builder.IsReadonly ?? builder.Owner.IsReadonly ?? false;
						builder.EnabilitySource = builder.EnabilitySource ?? builder.Owner.EnabilitySource;

						// The checks run in this order, so a builder matching several types takes
						// the first branch that matches.
						var group = builder as StructuredContentGroupBuilder;
						if (group != null)
						{
							return new ContentGroup(group, group.GetContainers());
						}

						var subForm = builder as StructuredContentSubFormBuilder;
						if (subForm != null)
						{
							return new SubFormGroup(subForm, subForm.GetContainers());
						}

						var list = builder as StructuredContentListBuilder;
						if (list != null)
						{
							return new ListGroup(list, list.GetContainers());
						}

						var fieldBuilder = builder as IStructuredContentFieldBuilder;
						if (fieldBuilder != null)
						{
							if (builder.IsReadonly.Value)
							{
								return (IContentFieldBase)new ContentReadOnlyField(fieldBuilder);
							}
							return new ContentField(fieldBuilder);
						}

						// Throwing here ends this child's stream with an error, so the parent
						// stops getting new children arrays.
						throw new Exception("Unsupported builder " + builder);
					})
					.Scan((previous, newField) =>
					{
						var disposable = previous as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
						return newField;
					});
			}

			public override void Dispose()
			{
				// Stops the subscription first so no rebuild adds nodes while the current ones are
				// being disposed.
				_subscription.Dispose();
				var currentChildren = _currentChildren;
				if (currentChildren != null)
				{
					foreach (var child in currentChildren.OfType<IDisposable>())
					{
						child.Dispose();
					}
				}
				base.Dispose();
			}
		}

		#endregion

		private readonly IDynamicProperty<IStructuredContentSource> _sourceProperty;
		private readonly BuilderContext<IViewModelBuilder> _context;

		/// <summary>
		/// The root has no parent builder and takes the property's name. Read-only is fixed to
		/// false, so descendants that inherit it through their owners stay writable unless they set
		/// it themselves.
		/// </summary>
		internal StructuredContentBuilder(IViewModelBuilder owner, IDynamicProperty<IStructuredContentSource> property)
			: base(null, property.Name)
		{
			_sourceProperty = property;
			_context = new BuilderContext<IViewModelBuilder>(owner);
			IsReadonly = false;
		}

		public IDynamicProperty<IStructuredContentSource> SourceProperty
		{
			get { return _sourceProperty; }
		}

		public ViewModelBase HostViewModel
		{
			// The view model that owns the view-model builder; its Subscriptions collection
			// receives everything Build creates.
			get { return _context.Owner.Owner; }
		}

		void IBuilder.Build()
		{
			// Starts enabled. Replay-one lets late subscribers get the current flag at once;
			// ContentSource.SetEnability drives it later.
			var enabilitySource = new ReplayOneSubject<bool>(Scheduler.Immediate);
			enabilitySource.OnNext(true);

			// Set before the root group is built, so the group and any child that falls back to
			// its owner's enablement see the combined stream. An existing source is ANDed with the
			// new flag: both must be true.
			EnabilitySource = EnabilitySource != null
				? Observable.CombineLatest(EnabilitySource, enabilitySource, (x, y) => x && y)
				: enabilitySource;

			var source = new ContentSource(
				new ContentGroup(this, GetContainers())
					.DisposeWith(HostViewModel.Subscriptions),
				enabilitySource
				).DisposeWith(HostViewModel.Subscriptions);

			// Publishing happens only after the whole tree is wired, so consumers never get a
			// partly built root.
			SourceProperty.Value.OnNext(source);

			enabilitySource.DisposeWith(HostViewModel.Subscriptions);
		}
	}
}
