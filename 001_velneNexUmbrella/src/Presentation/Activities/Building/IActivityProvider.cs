/*
 * Returns a named view activity or view group, using the given builder factory when one must be
 * created.
 */
using System;

namespace velneNex.Umbrella.Presentation.Activities.Building
{
	public interface IActivityProvider
	{
		ViewActivities.IViewActivity GetOrCreateView(string name, Func<IViewActivityBuilder> factory);
        ViewActivities.IViewActivitiesGroup GetOrCreateViewGroup(string name, Func<IActivitiesGroupBuilder> factory);
    }
}
