#region Header

#endregion

namespace velneNex.Umbrella.Concurrency
{
    using System.Reactive.Concurrency;

    /// <summary>
    /// BackgroundScheduler provider.
    /// </summary>
    /// <typeparam name="T">Type used to decided what is the priority.</typeparam>
    public interface IBackgroundSchedulerProvider<in T>
    {
        /// <summary>
        /// Returns a IScheduler that always prioritize the current stack's point over previous ones.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="name">The name of the scheduler.</param>
        /// <returns></returns>
        IPriorityScheduler Get(T context, string name);
    }
}
