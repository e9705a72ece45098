/*
 * Outcome of launching a view activity: the new instance, the activities linked to it and the
 * instances to deactivate. The shared Aborted value is built by the private constructor and leaves
 * all three properties null.
 */
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities
{
    internal class ActivityLaunchResult
    {
        public static readonly ActivityLaunchResult Aborted = new ActivityLaunchResult();

	    private ActivityLaunchResult() { }

        public ActivityLaunchResult(ViewActivityInstance instance, IViewActivity[] linkedInstances, ViewActivityInstance[] removedInstances)
        {
            LinkedInstances = linkedInstances;
            Instance = instance;
            ToDeactivate = removedInstances;
        }

        public ViewActivityInstance Instance { get; }
        public IViewActivity[] LinkedInstances { get; }
        public ViewActivityInstance[] ToDeactivate { get; }
    }
}
