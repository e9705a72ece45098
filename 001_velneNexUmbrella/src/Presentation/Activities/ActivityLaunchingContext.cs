/*
 * Gathers what an activity instance needs while prerequisites run: the activity, the service
 * locator, an editable parameter dictionary and a growing list of condition validators. Complete
 * hands all of them to the ActivityInstance constructor, which starts validating the collected
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities
{
	public class ActivityLaunchingContext : IServiceLocatorProvider
	{
		private readonly IActivityLauncher _launcher;
		private readonly List<IConditionValidator> _conditions = new List<IConditionValidator>();

		public ActivityLaunchingContext(IActivityLauncher launcher, IServiceLocator serviceLocator, IActivity activity, IEnumerable<KeyValuePair<string, object>> parameters = null)
		{
			Activity = activity;
			_launcher = launcher;
			ServiceLocator = serviceLocator;
			// Keys are compared without regard to case, so "Id" and "id" name the same parameter,
			// and two input keys that differ only in case make ToDictionary throw.
			Parameters = parameters.Safe().ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
		}

		public IActivity Activity { get; }

		public IServiceLocator ServiceLocator { get; }

		public IDictionary<string, object> Parameters { get; }

		public void AddCondition(IConditionValidator validator)
		{
			_conditions.Add(validator);
		}

		public ActivityInstance Complete(IScheduler instanceScheduler)
		{
			return new ActivityInstance(Activity, ServiceLocator, Parameters, _conditions, instanceScheduler);
		}
	}
}
