/*
 * Counts the transfers of a scope: those running, and those that completed or failed since the
 * scope was last idle. Once nothing runs for the reset delay, the ended ones are forgotten. A clone
 * reads the same counts and raises PropertyChanged on its own scheduler.
 */
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using velneNex.Umbrella.Services.Contract.BackgroundTransfer;

namespace velneNex.Umbrella.Services.BackgroundTransfer
{
	public class BackgroundTransferStats : IBackgroundTransferStats
	{
		private readonly object _gate = new object();
		private readonly IScheduler _scheduler;
		private readonly TimeSpan _resetDelay;
		private readonly SerialDisposable _reset = new SerialDisposable();

		public BackgroundTransferStats(IScheduler scheduler, TimeSpan resetDelay)
		{
			_scheduler = scheduler;
			_resetDelay = resetDelay;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int Running { get; private set; }

		public int Completed { get; private set; }

		public int Failed { get; private set; }

		internal void Start()
		{
			lock (_gate)
			{
				Running++;
				_reset.Disposable = null;
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		internal void End(bool failed)
		{
			lock (_gate)
			{
				Running--;
				if (failed)
				{
					Failed++;
				}
				else
				{
					Completed++;
				}

				if (Running == 0)
				{
					_reset.Disposable = _scheduler.Schedule(_resetDelay, Reset);
				}
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		private void Reset()
		{
			lock (_gate)
			{
				Completed = 0;
				Failed = 0;
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		public IBackgroundTransferStats CreateClone(IScheduler notifyPropertyChangedScheduler)
		{
			return new Clone(this, notifyPropertyChangedScheduler);
		}

		private class Clone : IBackgroundTransferStats
		{
			private readonly BackgroundTransferStats _source;

			public Clone(BackgroundTransferStats source, IScheduler scheduler)
			{
				_source = source;
				_source.PropertyChanged += (s, e) => scheduler.Schedule(() => PropertyChanged?.Invoke(this, e));
			}

			public event PropertyChangedEventHandler PropertyChanged;

			public int Running => _source.Running;

			public int Completed => _source.Completed;

			public int Failed => _source.Failed;
		}
	}

	public static class BackgroundTransferStatsExtensions
	{
		/// <summary>
		/// Counts each subscription to the states in the stats, until they complete (or end otherwise, as a failure).
		/// </summary>
		public static IObservable<BackgroundTransferState> UpdateStats(this IObservable<BackgroundTransferState> source, BackgroundTransferStats stats)
		{
			return Observable.Defer(() =>
			{
				var completed = false;
				stats.Start();
				return source
					.Do(_ => { }, () => completed = true)
					.Finally(() => stats.End(!completed));
			});
		}
	}
}
