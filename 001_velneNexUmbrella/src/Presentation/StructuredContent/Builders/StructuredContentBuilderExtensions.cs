/*
 * Fluent extension methods that declare structured-content forms on a view-model builder. Each
 * content property gets a root builder, under which groups, fields, sub-forms and lists are added
 * to the nearest group, along with display options and validation rules. Item methods return the
 * same builder, so calls chain. Adding a child from a non-group item walks up the Owner links to
 * the first group. Rules are tied to the root builder's host view model, so they are disposed with
 * its subscriptions, and the hierarchical enability helper combines an item's enability with that
 * of the closest ancestor that defines one.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using velneNex.Umbrella.Builder;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.StructuredContent.Builders.Rules;
using System.Reactive;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	public static class StructuredContentBuilderExtensions
	{
		/// <summary>
		/// Nothing is registered when buildAction is null; otherwise the root builder is fetched,
		/// filled and built only when the view-model builder runs its build dependencies, not
		/// during this call.
		/// </summary>
		public static T StructuredContent<T>(this T vmBuilder, IDynamicProperty<IStructuredContentSource> property, Action<IStructuredContentBuilder> buildAction = null)
			where T : IViewModelBuilder
		{
			if (buildAction != null)
			{
				vmBuilder.RegisterBuildDependency(() =>
				{
					var structuredContentBuilder = GetBuilder(vmBuilder, property);
					buildAction(structuredContentBuilder);
					structuredContentBuilder.Build();
				});
			}

			return vmBuilder;
		}

		/// <summary>
		/// Follows Owner links from the given item up to the first IStructuredContentBuilder, and
		/// throws when the chain ends before one is found.
		/// </summary>
		public static IStructuredContentBuilder GetRootBuilder(this IStructuredContentItemBuilder builder)
		{
			var current = builder;
			while (!(current is IStructuredContentBuilder))
			{
				current = current.Owner;

				if (current == null)
				{
					throw new Exception("not found");
				}
			}

			return current as IStructuredContentBuilder;
		}

		private static IStructuredContentBuilder GetBuilder(IViewModelBuilder ownerBuilder, IDynamicProperty<IStructuredContentSource> property)
		{
			// The key joins a fixed prefix with the property name, so each content property has
			// its own entry; the factory creates a StructuredContentBuilder for that property.
			return BuilderContext.GetOrCreateBuilder<IStructuredContentBuilder>(
				ownerBuilder,
				"ViewModel.StructuredContent.Builder." + property.Name,
				() => new StructuredContentBuilder(ownerBuilder, property));
		}

		/// <summary>
		/// Uses the property name when no field name is given, and reuses a child field with the
		/// same type and name if one exists, so calling Field twice returns one definition and runs
		/// the configure action on it again.
		/// </summary>
		public static IStructuredContentFieldBuilder<T> Field<T>(this IStructuredContentItemBuilder builder, IDynamicProperty<T> property, string name = null, Action<IStructuredContentFieldBuilder> fieldBuilder = null)
		{
			var groupBuilder = builder as IStructuredContentGroupBuilder;
			if (groupBuilder != null)
			{
				name = name ?? property.Name;
				var fieldDefinition =
					groupBuilder.Children.OfType<IStructuredContentFieldBuilder<T>>()
						.FirstOrDefault(x => x.Name == name);

				if (fieldDefinition == null)
				{
					fieldDefinition = new StructuredContentFieldBuilder<T>(groupBuilder, property, name);
					groupBuilder.Children.Add(fieldDefinition);
				}

				if (fieldBuilder != null)
				{
					fieldBuilder(fieldDefinition);
				}

				return fieldDefinition;
			}

			// A non-group item hands the call to its owner, so the field lands in the nearest
			// enclosing group; reaching the top without finding a group throws.
			if (builder.Owner == null)
			{
				throw new InvalidOperationException("Owner group is null.");
			}

			return Field<T>(builder.Owner, property, name, fieldBuilder);
		}

		/// <summary>
		/// Adds a sub-form whose content is the root of the last source given.
		/// </summary>
		public static IStructuredContentItemBuilder SubForm(this IStructuredContentItemBuilder builder, string name, IObservable<IStructuredContentSource> subFormSource)
		{
			return AddChild(builder, group => new StructuredContentSubFormBuilder(group, name, subFormSource));
		}

		/// <summary>
		/// Adds a list with the sub-form that the selector picks from each item of the last collection given.
		/// </summary>
		public static IStructuredContentItemBuilder List(this IStructuredContentItemBuilder builder, string name, IObservable<object[]> viewModelsCollectionSource, Func<object, IDynamicProperty<IStructuredContentSource>> subFormSelector)
		{
			return AddChild(builder, group => new StructuredContentListBuilder(group, name, viewModelsCollectionSource, subFormSelector));
		}

		/// <summary>
		/// Adds a group whose own children the action adds.
		/// </summary>
		public static IStructuredContentGroupBuilder Group(this IStructuredContentItemBuilder builder, string name, Action<IStructuredContentGroupBuilder> groupBuilder = null)
		{
			// The configure action runs after the group has been attached to its owner, so the
			// owner chain is already in place inside it.
			var group = AddChild(builder, owner => new StructuredContentGroupBuilder(owner, name));

			if (groupBuilder != null)
			{
				groupBuilder(group);
			}

			return group;
		}

		/// <summary>
		/// Creates the child with the nearest group as its owner and appends it; unlike Field, it
		/// never reuses an existing child, so repeated calls add duplicates.
		/// </summary>
		private static TChild AddChild<TChild>(IStructuredContentItemBuilder builder, Func<IStructuredContentGroupBuilder, TChild> create)
			where TChild : IStructuredContentItemBuilder
		{
			var groupBuilder = builder as IStructuredContentGroupBuilder;
			if (groupBuilder != null)
			{
				var child = create(groupBuilder);
				groupBuilder.Children.Add(child);

				return child;
			}

			if (builder.Owner == null)
			{
				throw new InvalidOperationException("Owner group is null.");
			}

			return AddChild(builder.Owner, create);
		}

		public static TBuilder Container<TBuilder>(this TBuilder builder, string name, double priority = 0)
			where TBuilder : IStructuredContentItemBuilder
		{
			// Containers accumulate: each call appends another definition carrying its own
			// priority.
			builder.Containers.Add(new StructuredContentContainerDefinition(name, priority));
			return builder;
		}

		public static TBuilder Label<TBuilder>(this TBuilder builder, string label)
			where TBuilder : IStructuredContentItemBuilder
		{
			builder.Label = label;
			return builder;
		}

		public static TBuilder Template<TBuilder>(this TBuilder builder, string definitionName)
			where TBuilder : IStructuredContentItemBuilder
		{
			builder.TemplateName = definitionName;
			return builder;
		}

		public static IStructuredContentFieldBuilder ReferenceData<TData>(this IStructuredContentFieldBuilder builder, IObservable<TData> source)
		{
			// A second source only logs a warning and then replaces the first.
			if (builder.ReferenceDataSource != null)
			{
				builder.Log().Warn("ReferenceDataSource already defined");
			}

			// A sequence of a reference type is already an IObservable<object> through covariance
			// and is used as it is; sequences of value types are boxed by the Select.
			builder.ReferenceDataSource = source as IObservable<object> ?? source.Select(x => (object)x);

			return builder;
		}

		public static IStructuredContentFieldBuilder ContextualCommand(this IStructuredContentFieldBuilder builder, Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<ICommand>> commandFactory)
		{
			// The task's result is merged with a never-ending sequence, so the command stream does
			// not complete even after the command is produced.
			builder.ContextualCommand = AsyncValue
				.FromTask<ICommand>(ct => commandFactory(ct)).Merge(Observable.Never<ICommand>());
			return builder;
		}

		public static TBuilder Data<TBuilder>(this TBuilder builder, string key, object data)
			where TBuilder : IStructuredContentItemBuilder
		{
			// An existing key is overwritten.
			builder.CustomData[key] = data;
			return builder;
		}

		public static TBuilder Visibility<TBuilder>(this TBuilder builder, IObservable<bool> visibilitySource)
			where TBuilder : IStructuredContentItemBuilder
		{
			// Only one visibility source is allowed per item; a second call throws instead of
			// replacing the first.
			if (builder.VisibilitySource != null)
			{
				throw new InvalidOperationException("Cannot define more than one visibility source for a field.  Use a group or combine sources.");
			}

			builder.VisibilitySource = visibilitySource;
			return builder;
		}

		public static TBuilder Enability<TBuilder, TProperty>(this TBuilder builder, IDynamicProperty<TProperty> property, Func<TProperty, bool> selector)
			where TBuilder : IStructuredContentItemBuilder
		{
			// Maps each value of the property through the selector and passes the result to the
			// observable overload, so the same one-source limit applies.
			return builder.Enability(property.Value.Select(selector));
		}

		public static TBuilder Enability<TBuilder>(this TBuilder builder, IObservable<bool> enabilitySource)
			where TBuilder : IStructuredContentItemBuilder
		{
			if (builder.EnabilitySource != null)
			{
				throw new InvalidOperationException("Cannot define more than enability source for a field.  Use a group or combine sources.");
			}

			builder.EnabilitySource = enabilitySource;
			return builder;
		}

		public static TBuilder ReadOnly<TBuilder>(this TBuilder builder)
			where TBuilder : IStructuredContentItemBuilder
		{
			builder.IsReadonly = true;
			return builder;
		}

		internal static IObservable<bool> ComputeHierarchicalEnability(this IStructuredContentItemBuilder builder)
		{
			// Climbs owners until one defines an enability source or has no owner of its own. For
			// example, a chain of field, then a group without a source, then a group with a source
			// stops at the second group, while a chain with no sources stops at the topmost owner,
			// whose source is null.
			var parentEnabilityOwner = builder.Owner;
			while (parentEnabilityOwner != null
				&& parentEnabilityOwner.EnabilitySource == null
				&& parentEnabilityOwner.Owner != null)
			{
				parentEnabilityOwner = parentEnabilityOwner.Owner;
			}
			var parentEnablility = parentEnabilityOwner == null ? null : parentEnabilityOwner.EnabilitySource;
			// With no ancestor source, the item's own source is returned, and it may be null.
			if (parentEnablility == null)
			{
				return builder.EnabilitySource;
			}
			if (builder.EnabilitySource == null)
			{
				return parentEnablility;
			}

			// Combining the parent and the local enability requires both to be true, hence the &.
			return parentEnablility.CombineLatest(builder.EnabilitySource, (fromParent, thisBuilder) => fromParent & thisBuilder);
		}

		public static TBuilder CustomRule<TBuilder, TData>(this TBuilder builder, Func<TData, CancellationToken, Task<bool>> validation, Func<string> errorMessage, RuleOperationMode mode = RuleOperationMode.Automatic, RuleResultLevel invalidLevel = RuleResultLevel.Error, IScheduler scheduler = null)
			where TBuilder : IStructuredContentFieldBuilder<TData>
		{
			// A null scheduler falls back to Schedulers.Default, as in the other rule methods.
			var rule = new BooleanAsyncRule<TData>(builder.Property as IDynamicProperty<TData>, validation, errorMessage, mode, invalidLevel, scheduler ?? Schedulers.Default);
			return builder.AddRule(rule);
		}

		public static TBuilder CustomRule<TBuilder, TData1, TData2>(this TBuilder builder, IDynamicProperty<TData2> property2, Func<TData1, TData2, CancellationToken, Task<bool>> validation, Func<string> errorMessage, RuleOperationMode mode = RuleOperationMode.Automatic, RuleResultLevel invalidLevel = RuleResultLevel.Error, IScheduler scheduler = null)
			where TBuilder : IStructuredContentFieldBuilder<TData1>
		{
			// The second property is watched as well, so a change in either property re-runs the
			// predicate.
			var rule = new BooleanAsyncRule<TData1, TData2>(builder.Property as IDynamicProperty<TData1>, property2, validation, errorMessage, mode, invalidLevel, scheduler ?? Schedulers.Default);
			return builder.AddRule(rule);
		}

		public static TBuilder Required<TBuilder>(this TBuilder builder, string errorMessage, ushort minLength = 1, RuleOperationMode mode = RuleOperationMode.Automatic, RuleResultLevel invalidLevel = RuleResultLevel.Error, IScheduler scheduler = null)
			where TBuilder : IStructuredContentFieldBuilder
		{
			// Wraps the fixed message in a factory and hands the call to the overload below.
			return Required(builder, () => errorMessage, minLength, mode, invalidLevel, scheduler);
		}

		public static TBuilder Required<TBuilder>(this TBuilder builder, Func<string> errorMessage, ushort minLength = 1, RuleOperationMode mode = RuleOperationMode.Automatic, RuleResultLevel invalidLevel = RuleResultLevel.Error, IScheduler scheduler = null)
			where TBuilder : IStructuredContentFieldBuilder
		{
			var rule = new PropertyRequiredRule(builder.Property, minLength, mode, errorMessage, invalidLevel, scheduler ?? Schedulers.Default);
		
			return builder.AddRule(rule);
		}

		private static readonly Regex EmailRegex = new Regex(
			@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z"
			, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		private static TBuilder AddRule<TBuilder, TRule>(this TBuilder builder, TRule rule)
			where TBuilder : IStructuredContentFieldBuilder
			where TRule : class, IRule, IDisposable
		{
			// GetRootBuilder throws if the field has no root; the rule is disposed together with
			// the host view model's subscriptions.
			rule.DisposeWith(builder.GetRootBuilder().HostViewModel.Subscriptions);
			builder.Rules.Add(rule);

			return builder;
		}
	}
}
