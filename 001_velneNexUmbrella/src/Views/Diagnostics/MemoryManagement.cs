/*
 * Watches pages that the activity tracker reports as destroyed and logs an error for each one that
 * can still be reached after a delay, while also forcing garbage collections on a timer. Both
 * subscriptions go into one composite disposable, and the caller disposes it to stop tracking.
 */
namespace velneNex.Umbrella.Views.Diagnostics
{
	using System;
	using System.Linq;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Logging;
	using velneNex.Umbrella.Services.Diagnostics;
	using global::Umbrella.Services.Android.Navigation;

	public static class MemoryManagement
	{
		public static IDisposable TrackUnloadedPagesLeaks(IActivityTracker tracker, int startDelay = 5, int outputDelay = 5, bool heartBeatToLog = false, TimeSpan? gcCollect = null)
		{
			// Sequence number shown in each warning, incremented once for every destroyed page.
			var count = 0;

			var disposables = new CompositeDisposable();

			try
			{
				// Forces a collection every gcCollect interval, 20 seconds by default; errors in
				// the sequence are ignored, and a failure to set up the timer is only logged as a
				// warning.
				Observable.Interval(gcCollect ?? TimeSpan.FromSeconds(20), Concurrency.Schedulers.Default)
					.Subscribe(_ => System.GC.Collect(), ex => { })
					.DisposeWith(disposables);
			}
			catch (Exception)
			{
				LogManager.GetLogger(typeof(MemoryManagement)).Warn("ExecutionEngineException has been caught in the Memory Management class");
			}

			// Each page is held only through a WeakReference; its timer first fires after
			// startDelay and then every outputDelay, forces a collection, waits outputDelay again,
			// and logs only while the page is still alive. The leak counter rises on subscribe and
			// falls when the sequence ends. With the defaults, tick 0 reports (0+1)*5+5 = 10
			// seconds.
			tracker
				.ObserveDestroyed()
				.Select(a => new
				{
					Count = count++,
					Weak = new WeakReference(a),
					TypeName = a.GetType().ToString()
				})
				.SelectMany(x => Observable
					.Timer(TimeSpan.FromSeconds(startDelay), TimeSpan.FromSeconds(outputDelay), Concurrency.Schedulers.Default)
					.TakeWhile(_ => x.Weak.Target != null)
					.Do(
						_ =>
						{
							if (heartBeatToLog)
							{
								tracker.Log().Debug("Checking for pages memory leaks...");
							}
						})
					.Do(_ => System.GC.Collect())
					.Delay(TimeSpan.FromSeconds(outputDelay), Concurrency.Schedulers.Default)
					.TakeWhile(_ => x.Weak.Target != null)
					.DoOnSubscribe(() => Performance.Increment("MemoryManagement.LeakingPagesCount"))
					.Finally(() => Performance.Decrement("MemoryManagement.LeakingPagesCount"))
					.Select(i => "MEMORY LEAK WARNING! - page #" + x.Count + " - " + x.TypeName + " is still not collected after " + ((i + 1) * outputDelay + startDelay) +
					  " seconds."))
				.Subscribe(text => tracker.Log().Error(text), ex => { })
				.DisposeWith(disposables);
			return disposables;
		}
	}
}
