/*
 * Starts an activity by running each of its prerequisites in order against a shared launching
 * context, then turning that context into a running instance. Prerequisites receive the context,
 * so they can add condition validators or change parameters before it is completed.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities
{
	public class ActivityLauncher : IActivityLauncher
	{
        private readonly IServiceLocator _serviceLocator;
        private readonly IScheduler _activityExecutionScheduler;

		public ActivityLauncher(IServiceLocator serviceLocator, IScheduler activityExecutionScheduler)
        {
            _serviceLocator = serviceLocator;
            _activityExecutionScheduler = activityExecutionScheduler;
        }

		public async Task<ActivityInstance> Start(CancellationToken ct, IActivity activity, IEnumerable<KeyValuePair<string, object>> parameters = null)
		{
            var context = new ActivityLaunchingContext(this, _serviceLocator, activity, parameters);

            foreach (var prerequisite in activity.Prerequisites)
            {
                var result = await prerequisite.Invoke(ct, context);
                // The first prerequisite that reports Aborted stops the loop, so later
                // prerequisites never run and the caller gets the shared Aborted instance instead
                // of a new one.
                if (result == PrerequisiteResult.Aborted)
                {
                    return ActivityInstance.Aborted;
                }
            }

            return context.Complete(_activityExecutionScheduler);
		}
	}
}
