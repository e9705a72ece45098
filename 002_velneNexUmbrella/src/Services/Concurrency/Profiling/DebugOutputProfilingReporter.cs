/*
 * Logs profiled scheduler items and named profiling steps, doing each write as an action on the
 * given logging scheduler rather than on the calling thread. Completed items are logged at Info,
 * Warn or Error by comparing their delay and run duration against two thresholds. Items in any
 * other status are logged at Warn.
 */
using System;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public class DebugOutputProfilingReporter : IProfilingReporter
	{
		private readonly IScheduler _loggingScheduler;
		private readonly TimeSpan _maxDurationWarning;
		private readonly TimeSpan _maxDurationError;

		public DebugOutputProfilingReporter(IScheduler loggingScheduler, TimeSpan? maxDurationWarning = null, TimeSpan? maxDurationError = null)
		{
			if(loggingScheduler == null) throw new ArgumentNullException("loggingScheduler");

			_loggingScheduler = loggingScheduler;
			// Unset thresholds default to 0.5 s for warning and 1 s for error.
			_maxDurationWarning = maxDurationWarning ?? TimeSpan.FromSeconds(0.5);
			_maxDurationError = maxDurationError ?? TimeSpan.FromSeconds(1);
		}

		public void ItemCompleted(ProfilingScheduledItem item)
		{
			if(item == null)
			{
				return;
			}

			_loggingScheduler.Schedule(() =>
			{
				// The message is built inside the scheduled action, so the item's text is taken
				// when the log write runs, not when the item is reported.
				var message = "PR: " + item;
				var logger = this.Log();
				if(logger == null)
				{
					// Without a logger the report is dropped silently.
					return;
				}

				if(item.Status == ScheduledItemStatus.Completed)
				{
					// With the defaults, a delay of 0.2 s and a duration of 0.7 s passes the
					// warning check but not the error one, giving Warn; a delay or duration above
					// 1 s gives Error.
					if(item.Delay.Value > _maxDurationWarning || item.Duration.Value > _maxDurationWarning)
					{
						if(item.Delay.Value > _maxDurationError || item.Duration.Value > _maxDurationError)
						{
							logger.Error(message, (Exception)null);
						}
						else
						{
							logger.Warn(message, (Exception)null);
						}
					}
					else
					{
						logger.Info(message, (Exception)null);
					}
				}
				else
				{
					// Any status other than Completed is logged at Warn, whatever its timings.
					logger.Warn(message, (Exception)null);
				}
			});
		}

		public void MarkStepCompleted(string name)
		{
			_loggingScheduler.Schedule(() =>
			{
				var message = string.Format(CultureInfo.InvariantCulture, "================= >>>> PROFILING STEP \"{0}\" REACHED", name);
				this.Log().Info(message, (Exception)null);
			});
		}
	}
}
