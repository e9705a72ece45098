/*
 * Extension method that wraps any IScheduler in a GatedScheduler, so work scheduled on the result
 * waits until the gate completes.
 */
#region Header

#endregion

namespace velneNex.Umbrella.Concurrency
{
    using System.Reactive.Concurrency;

    /// <summary>
    /// Provides extensions methods for IScheduler.
    /// </summary>
    public static class GateSchedulerExtensions
    {
        /// <summary>
        /// Creates a gated version of the given scheduler that runs tasks only once the gate is open.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="gate">The gate.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// IDisposableNamedScheduler.
        /// </returns>
        public static IDisposableNamedScheduler Gated<T>(this IScheduler scheduler, IAsyncValue<T> gate, string name = null)
        {
            // Only the scheduler is checked here; the gate is checked by the GatedScheduler
            // constructor, and a null name later shows as "Gated".
            if(scheduler == null) { throw new System.ArgumentNullException("scheduler"); }
            return new GatedScheduler<T>(scheduler, gate, name);
        }
    }
}
