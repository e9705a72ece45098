/*
 * Builds view activities and flows by name and keeps them in case-insensitive registries, so a
 * later request for the same name returns the object stored first. The extension methods use the
 * caller's member name as the key and pass a factory for a builder. The provider stamps the key
 * onto the builder as its name before building. Lookups by name and for the home activity scan the
 * registered view groups rather than the activity registry, so an activity is found only if some
 * group lists it. Flows number their steps and, when an instance is validated, report which
 * running instances of the flow become invalid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Collections;

namespace velneNex.Umbrella.Presentation.Activities.Building
{
	/// <summary>
	/// Creates the activities and their groups, and is the registry in which the controller finds them.
	/// </summary>
	public class ActivityProvider : IActivityProvider, IViewActivityRegistry
	{
		/// <summary>
		/// Both registries compare keys with OrdinalIgnoreCase, so "Login" and "login" refer to the
		/// same entry.
		/// </summary>
		readonly SynchronizedDictionary<string, IActivity> _activities = new SynchronizedDictionary<string, IActivity>(StringComparer.OrdinalIgnoreCase);
		readonly SynchronizedDictionary<string, IActivitiesGroup> _groups = new SynchronizedDictionary<string, IActivitiesGroup>(StringComparer.OrdinalIgnoreCase);

		public IViewActivity GetOrCreateView(string name, Func<IViewActivityBuilder> factory)
		{
			// The key overwrites whatever name the factory's builder carried. If the name already
			// holds an activity that is not an IViewActivity, the cast throws
			// InvalidCastException.
			return (IViewActivity)_activities.GetOrAdd(name, n => { var builder = factory(); builder.Name = n; return builder.Build(); });
		}

		public IViewActivitiesGroup GetOrCreateViewGroup(string name, Func<IActivitiesGroupBuilder> factory)
		{
			return (IViewActivitiesGroup)_groups.GetOrAdd(name, n => { var builder = factory(); builder.Name = n; return builder.Build(); });
		}

		/// <summary>
		/// Unlike FindActivity, this throws KeyNotFoundException with the requested name when no
		/// group lists the activity.
		/// </summary>
		public ViewActivityInfos GetActivity(string name)
			=> FindActivity(name) ?? throw new KeyNotFoundException("There is no view activity named '{0}' in a group.".InvariantCultureFormat(name));

		public ViewActivityInfos FindActivity(string name)
			=> Find(item => item.Activity.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

		public ViewActivityInfos GetHomeActivity()
			=> Find(item => item.Activity.IsHome()) ?? throw new InvalidOperationException("There is no home view activity in a group.");

		/// <summary>
		/// Only groups that implement IViewActivitiesGroup are searched; the first match in group
		/// order, then item order, wins, and null is returned when nothing matches.
		/// </summary>
		private ViewActivityInfos Find(Func<ViewActivitiesGroupItem, bool> predicate)
			=> _groups.Values
				.OfType<IViewActivitiesGroup>()
				.SelectMany(group => group.Activities.Where(predicate).Select(item => new ViewActivityInfos(group, item)))
				.FirstOrDefault();
	}

	public static class ActivityProviderExtensions
	{
		/// <summary>
		/// With no explicit name, CallerMemberName supplies the calling member's name, e.g. a
		/// property named Login registers the activity "Login".
		/// </summary>
		public static IViewActivity Content<TViewModel>(this IActivityProvider provider, [CallerMemberName]string name = null)
		{
			return provider
				.GetOrCreateView(name, () => new ContentViewActivityBuilder(typeof(TViewModel))); 
		}


		public static IViewActivity Content<TViewModel>(this IActivityProvider provider, Action<ContentViewActivityBuilder> buildAction, [CallerMemberName]string name = null)
		{
			return provider
				.GetOrCreateView(name, () => new ContentViewActivityBuilder(typeof(TViewModel)).Apply(buildAction));
		}

		public static IViewActivitiesGroup Flow(this IActivityProvider provider, Action<FlowBuilder> buildAction, [CallerMemberName]string name = null)
		{
			return provider
				.GetOrCreateViewGroup(name, () => new FlowBuilder().Apply(buildAction));
		}
	}

	/// <summary>
	/// Collects the view model type, prerequisites and post-build actions for one content activity
	/// and turns them into a ViewActivity.
	/// </summary>
	public class ContentViewActivityBuilder : IViewActivityBuilder
	{
		private readonly Type _viewModelType;
		private readonly List<Action<IActivity>> _buildActions = new List<Action<IActivity>>();
		private readonly List<IActivityPrerequisite> _prerequisites = new List<IActivityPrerequisite>();
		private readonly List<IViewActivity> _dependencies = new List<IViewActivity>();

		/// <summary>
		/// One condition provider instance is shared by every builder.
		/// </summary>
		private static readonly IConditionProvider _conditionProvider = new ConditionProvider();

		public ContentViewActivityBuilder(Type viewModelType)
		{
			_viewModelType = viewModelType;
		}

		public string Name { get; set; }

		/// <summary>
		/// Gets or sets whether the activity is the home one.
		/// </summary>
		public bool IsHome { get; set; }

		/// <summary>
		/// Gets or sets whether the activity clears the others (but the home one) when it is started.
		/// </summary>
		public bool IsTop { get; set; }

		public void AddPrerequisite(IActivityPrerequisite prerequisite)
		{
			_prerequisites.Add(prerequisite);
		}

		public void AppendBuild(Action<IActivity> action)
		{
			_buildActions.Add(action);
		}

		IActivity IActivityBuilder.Build()
		{
			// The lists are copied to arrays, so changing the builder after Build does not alter
			// the built activity.
			var activity = new ViewActivity(Name, _viewModelType, _prerequisites.ToArray(), _dependencies.ToArray(), IsHome, IsTop);

			// Build actions run in the order they were appended, after the activity exists.
			_buildActions.ForEach(action => action(activity));

			return activity;
		}

		public IConditionProvider Conditions
		{
			get { return _conditionProvider; }
		}
	}

	public class FlowBuilder : IActivitiesGroupBuilder
	{
		private readonly List<Step> _steps = new List<Step>();

		private class Step
		{
			public IViewActivity Activity { get; set; }
			public bool CanGoBack { get; set; }
			public Int32 Index { get; set; }
		}

		public string Name { get; set; }

		public FlowBuilder AddStep(IViewActivity activity, bool canGoBack = true)
		{
			// Index is the count before adding, so steps are numbered 0, 1, 2… in the order they
			// are added.
			_steps.Add(new Step { Activity = activity, CanGoBack = canGoBack, Index = _steps.Count });
			return this;
		}

		IActivitiesGroup IActivitiesGroupBuilder.Build()
		{
			return new Flow(this.Name, _steps);
		}

		private class Flow : IViewActivitiesGroup
		{
			private readonly Dictionary<IViewActivity, Step> _steps;

			public Flow(string name, List<Step> steps)
			{
				// ToDictionary throws ArgumentException if the same activity was added as two
				// steps.
				_steps = steps.ToDictionary(step => step.Activity);

				Name = name;
				Activities = steps.Select(step => new ViewActivitiesGroupItem(step.Activity, step.Index)).ToArray();
			}

			public string Name { get; private set; }

			public GroupMultiplicity Multiplicity
			{
				get
				{
					return GroupMultiplicity.Single;
				}
			}

			public IEnumerable<ViewActivitiesGroupItem> Activities { get; private set; }

			public async Task<InstanceValidationResult> ValidateInstance(
				System.Threading.CancellationToken ct,
				ViewActivityRequest request,
				IViewActivityInstance instance, 
				InstanceLaunchMode launchMode, 
				IEnumerable<IViewActivityInstance> runningActivities
			)
			{
				// Reusing an instance with different parameters makes it invalid; every other
				// launch mode keeps it valid.
				var validity = launchMode == InstanceLaunchMode.ReuseWithDifferentParameters
					? InstanceValidity.Invalid
					: InstanceValidity.Valid;


				// Throws KeyNotFoundException if the instance's activity is not a step of this
				// flow; the same holds for each running instance below.
				var instanceStep = _steps[instance.Activity];

				// The launched instance is added to the running ones and all are sorted by step
				// index, highest first.
				var instances = runningActivities.Concat(instance)
					.Select(i => new { instance = i, step = _steps[i.Activity] })
					.OrderByDescending(x => x.step.Index)
					.ToArray();

				// Takes the leading entries whose step is at or after the launched step.
				var previous = instances.TakeWhile(x => x.step.Index >= instanceStep.Index);
				// Skips later steps and steps that allow going back, keeping everything from the
				// first earlier-or-equal step that cannot go back. Example: steps 0–3 with step 1
				// not allowing back; launching step 2 with 0, 1 and 3 running sorts to 3, 2, 1, 0,
				// gives previous 3, 2 and next 1, 0.
				var next = instances.SkipWhile(x => x.step.Index > instanceStep.Index || x.step.CanGoBack);

				// In that example the invalid instances are 3, 1 and 0; only the launched instance
				// itself is excluded.
				var invalidInstances = previous.Concat(next).Select(x => x.instance).Except(new[] { instance });

				return new InstanceValidationResult(validity) { LinkedActivities = null, InvalidInstances = invalidInstances };
			}

			public void Build(IViewModelBuilder builder, ActivityInstance instance)
			{
			}
		}
	}
}
