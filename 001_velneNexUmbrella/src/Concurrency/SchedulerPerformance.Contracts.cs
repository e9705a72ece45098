/*
 * Describes scheduler use over a period. A period has a start, a length and usage records, and
 * each record gives a scheduler, a wait time, an optional duration, a call stack, a thread number
 * and an end state.
 */
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
    public enum SchedulerPerformancePeriodStateType : byte
    {
        DidNotRun = 0x00,
        TerminatedSuccessfully = 0x01,
        NotTerminatedYet = 0x02,
        TerminatedWithAnException = 0x03,
        /// <summary>
        /// The later names are aliases of the first four values, so each one compares equal to its
        /// counterpart.
        /// </summary>
        Cancelled = DidNotRun,
        Completed = TerminatedSuccessfully,
        Running = NotTerminatedYet,
        Executing = NotTerminatedYet,
        Failed = TerminatedWithAnException,
        Faulted = TerminatedWithAnException
    }

    public interface ISchedulerPerformancePeriodUsage
    {
        IScheduler Scheduler { get; }
        TimeSpan? Duration { get; }
        TimeSpan WaitTime { get; }
        string CallStack { get; }
        ushort ThreadNumber { get; }
        SchedulerPerformancePeriodStateType State { get; }
    }

    public interface ISchedulerPerformancePeriod
    {
        DateTimeOffset Start { get; }
        TimeSpan Length { get; }
        ISchedulerPerformancePeriodUsage[] Usage { get; }
    }
}
