/*
 * Shortcuts that ask an IPriorityScheduler for the scheduler of one SchedulingPriority level,
 * supplying a default name when none is given. With the InternalPriorityScheduler from
 * BackgroundSchedulerProvider, each level is created once and then cached, so the name passed here
 * matters only on the first request for that level.
 */
#region Header

#endregion

namespace velneNex.Umbrella.Concurrency
{
    /// <summary>
    /// Provides method extensions of IPriorityScheduler
    /// </summary>
    public static class PrioritySchedulerExtensions
    {
        /// <summary>
        /// Gets the ExtraLow priority scheduler.
        /// </summary>
        /// <param name="priorityScheduler">The priority scheduler.</param>
        /// <param name="name">The name.</param>
        /// <returns>INamedScheduler.</returns>
        public static INamedScheduler ExtraLow(this IPriorityScheduler priorityScheduler, string name = null)
        {
            // Without a name the level is called "ExtraLowPriority", which
            // InternalPriorityScheduler appends to its own name after a dot.
            return priorityScheduler.GetForPriority(SchedulingPriority.ExtraLow, name ?? "ExtraLowPriority");
        }

        /// <summary>
        /// Gets the Low priority scheduler.
        /// </summary>
        /// <param name="priorityScheduler">The priority scheduler.</param>
        /// <param name="name">The name.</param>
        /// <returns>INamedScheduler.</returns>
        public static INamedScheduler Low(this IPriorityScheduler priorityScheduler, string name = null)
        {
            return priorityScheduler.GetForPriority(SchedulingPriority.Low, name ?? "LowPriority");
        }

        /// <summary>
        /// Gets the Normal priority scheduler.
        /// </summary>
        /// <param name="priorityScheduler">The priority scheduler.</param>
        /// <param name="name">The name.</param>
        /// <returns>INamedScheduler.</returns>
        public static INamedScheduler Normal(this IPriorityScheduler priorityScheduler, string name = null)
        {
            // InternalPriorityScheduler also uses the Normal level for its own Schedule and Now
            // calls, so whichever name reaches this level first is the name used for those calls
            // too.
            return priorityScheduler.GetForPriority(SchedulingPriority.Normal, name ?? "NormalPriority");
        }

        /// <summary>
        /// Gets the High priority scheduler.
        /// </summary>
        /// <param name="priorityScheduler">The priority scheduler.</param>
        /// <param name="name">The name.</param>
        /// <returns>INamedScheduler.</returns>
        public static INamedScheduler High(this IPriorityScheduler priorityScheduler, string name = null)
        {
            return priorityScheduler.GetForPriority(SchedulingPriority.High, name ?? "HighPriority");
        }
    }
}
