/*
 * Provides one fixed default scheduler and reports, per thread, whether that thread has dispatcher
 * access. The answer is worked out on a thread's first GetCurrentSchedulerInfo call and cached in
 * a thread-static field, so later calls on that thread return the same object.
 */
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Services;
using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Defines a default implementation mholding a single default scheduler, assuming ISchedulersProvider.Current does not have dispatcher access.
	/// </summary>
	public class DefaultSchedulersProvider : ISchedulersProvider
	{
		private class SchedulerInfo : ISchedulerInfo
		{
			/// <summary>
			/// Shared by every thread without dispatcher access; its dispatcher is null.
			/// </summary>
			internal static readonly SchedulerInfo Default = new SchedulerInfo(isDispatcher: false);

			private readonly IScheduler _dispatcher;
			private readonly int? _managedThreadId;

            internal SchedulerInfo(bool isDispatcher)
			{
				IsOnDispatcher = isDispatcher;

				if (isDispatcher)
				{
                    // Captures UIThread.Current when a thread with dispatcher access first asks.
                    this._dispatcher = UIThread.Current;
					this._managedThreadId = Thread.CurrentThread.ManagedThreadId;
				}
			}

			public bool IsOnDispatcher { get; }

			public IScheduler GetDispatcher()
			{
				return _dispatcher;
			}
		}

		[ThreadStatic]
		private static SchedulerInfo _schedulerInfo;

		private readonly IScheduler _defaultScheduler;
		public DefaultSchedulersProvider(IScheduler defaultScheduler)
		{
            _defaultScheduler = defaultScheduler;
		}

		IScheduler ISchedulersProvider.Default
		{
			get
			{
				return _defaultScheduler;
			}
		}

		public ISchedulerInfo GetCurrentSchedulerInfo()
		{
			var schedulerInfo = _schedulerInfo;
			// A null field means this thread has not asked yet.
			if (schedulerInfo == null)
			{
				schedulerInfo =
					DesignTimeHelper.HasDispatcherAccess
					? new SchedulerInfo(isDispatcher: true)
					: SchedulerInfo.Default;

				_schedulerInfo = schedulerInfo;
			}

			return schedulerInfo;
		}
	}
}
