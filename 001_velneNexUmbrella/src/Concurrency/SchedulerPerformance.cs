/*
 * Immutable records of scheduler load. A SchedulerPerformancePeriod gives a period's start and
 * length, the total time in use and one SchedulerPerformancePeriodUsage per scheduler, and each
 * usage pairs a scheduler with how long it was busy. The constructors only store their arguments,
 * and the private setters keep the properties from being reassigned afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Concurrency
{
    #region Model

    /// <summary>
    /// Performance analysis of a scheduler during a period of time.
    /// Note: All properties under this class are guaranteed to be immutable.
    /// </summary>
    public sealed class SchedulerPerformancePeriod
    {
        /// <summary>
        /// Beginning of the period for which the analysis applies
        /// </summary>
        public DateTimeOffset PeriodBegin { get; private set; }
        /// <summary>
        /// Length of the period for which the analysis applies
        /// </summary>
        public TimeSpan Length { get; private set; }
        /// <summary>
        /// Summation of <see cref="SchedulerPerformancePeriodUsage.Duration"/> over all schedulers
        /// </summary>
        public TimeSpan UsageTime { get; private set; }
        /// <summary>
        /// <see cref="SchedulerPerformancePeriodUsage"/> for each scheduler
        /// </summary>
        public SchedulerPerformancePeriodUsage[] Usage { get; private set; }

        /// <summary>
        /// UsageTime is not computed here; the caller supplies it, so usages of 2 s and 3 s would
        /// come with 5 s. The usage array reference is stored as passed, and no argument is
        /// checked.
        /// </summary>
        public SchedulerPerformancePeriod(DateTimeOffset periodBegin, TimeSpan length, TimeSpan usageTime, SchedulerPerformancePeriodUsage[] usage)
        {
            PeriodBegin = periodBegin;
            Length = length;
            UsageTime = usageTime;
            Usage = usage;
        }
    }

    /// <summary>
    /// Usage of a scheduler during a period of time.
    /// Note: All properties under this class are guaranteed to be immutable.
    /// </summary>
    public sealed class SchedulerPerformancePeriodUsage
    {
        /// <summary>
        /// Scheduler for which this usage applies
        /// </summary>
        public IScheduler Scheduler { get; private set; }
        /// <summary>
        /// Time the scheduler was in use during the specified period
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The values are kept exactly as given, so a null scheduler or a negative duration is
        /// stored unchanged.
        /// </summary>
        public SchedulerPerformancePeriodUsage(IScheduler scheduler, TimeSpan duration)
        {
            Scheduler = scheduler;
            Duration = duration;
        }
    }
    
    #endregion
}
