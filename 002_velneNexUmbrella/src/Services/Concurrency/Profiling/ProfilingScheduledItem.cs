/*
 * One item scheduled through a profiling scheduler: when it was expected to start, when it began
 * and ended, and how. It reports itself to the reporter once it ends, normally, with an exception
 * or canceled before it began.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public class ProfilingScheduledItem
	{
		private readonly IProfilingReporter _reporter;
		private readonly DateTimeOffset _expectedStart;
		private readonly Stopwatch _stopwatch = new Stopwatch();
		private readonly object _gate = new object();

		public ProfilingScheduledItem(IProfilingReporter reporter, SchedulerContext origin, INamedScheduler scheduler, DateTimeOffset expectedStart)
		{
			_reporter = reporter;
			Origin = origin;
			Scheduler = scheduler;
			_expectedStart = expectedStart;
		}

		public SchedulerContext Origin { get; private set; }

		public INamedScheduler Scheduler { get; private set; }

		public ScheduledItemStatus Status { get; private set; }

		/// <summary>
		/// How long the item waited past its expected start.
		/// </summary>
		public TimeSpan? Delay { get; private set; }

		/// <summary>
		/// How long the item ran.
		/// </summary>
		public TimeSpan? Duration { get; private set; }

		public Exception Exception { get; private set; }

		public void ReportBegin()
		{
			lock (_gate)
			{
				Delay = DateTimeOffset.UtcNow - _expectedStart;
				Status = ScheduledItemStatus.Running;
				_stopwatch.Start();
			}
		}

		public void ReportEndNormally()
		{
			End(ScheduledItemStatus.Completed, null);
		}

		public void ReportEndWithException(Exception exception)
		{
			End(ScheduledItemStatus.Faulted, exception);
		}

		public void ReportCanceled()
		{
			lock (_gate)
			{
				if (Status != ScheduledItemStatus.Scheduled)
				{
					return;
				}
				Status = ScheduledItemStatus.Canceled;
			}
			_reporter.ItemCompleted(this);
		}

		private void End(ScheduledItemStatus status, Exception exception)
		{
			lock (_gate)
			{
				_stopwatch.Stop();
				Duration = _stopwatch.Elapsed;
				Status = status;
				Exception = exception;
			}
			_reporter.ItemCompleted(this);
		}

		public override string ToString()
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				"{0} {1} delay={2:0.000}s duration={3:0.000}s{4}{5}",
				Scheduler.GetFullName(),
				Status,
				Delay.GetValueOrDefault().TotalSeconds,
				Duration.GetValueOrDefault().TotalSeconds,
				Exception == null ? "" : " " + Exception.GetType().Name + ": " + Exception.Message,
				Origin == null ? "" : " from " + Origin);
		}
	}
}
