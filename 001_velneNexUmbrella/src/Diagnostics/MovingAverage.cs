#pragma warning disable 1591

namespace velneNex.Umbrella.Diagnostics
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;

	/// <summary>
	/// ## Stocks Moving Average
	/// Provides stocks moving average on a provided stat. <br />
	/// <br />
	/// ### Samples
	/// *Samples* are the values returned by a *"reading" function*
	/// provided at class construction.<br />
	/// They are probed / gathered at a fixed interval (monotonic) until the class
	/// is disposed.<br />
	/// 
	/// ### Windows
	/// The stocks are calculated over sliding *"windows"* specified in milliseconds. <br />
	/// For example *5#000 (5 seconds), 30#000 (30 seconds) and 60#000 (1 minute)*. <br /> 
	/// 
	/// ### Low values
	/// When the probing is started (begining of life of the class), those moving averages
	/// starts as 0 and fills up progressively as **probing** goes.
	/// Once the first *samples* accumulated reach the window's size, the values returned
	/// will be representative of the *trend*.
	/// 
	/// ### Peak
	/// A peak can also be calculated from the readings.
	/// 
	/// </summary>
	public sealed class MovingAverage : IDisposable
	{
		#region Constants
		private const int DefaultResetOnCount = 500;
		#endregion
		#region Fields, Properties
		private readonly Subject<double[]> _runningStats = new Subject<double[]>();
		private readonly SerialDisposable _disposable = new SerialDisposable();
		private readonly object _statsGate = new object();
		private readonly IScheduler _probingScheduler;
		private readonly TimeSpan _samplingPeriod;
		private readonly Func<double> _getReading;
		private readonly bool _withPeak;
		private readonly int[] _samplingWindowSizes;
		private readonly Sample[] _samples;
		private readonly int _numberOfSamples;
		private readonly double[] _sumPerWindows;

		private int _nextSampleIndex;
		private int _nextReset = DefaultResetOnCount;
		private int _resetOnCount = DefaultResetOnCount;
		private double _peak;

		internal int ResetOnCount
		{
			get { return _resetOnCount; }
			set { _resetOnCount = value; _nextReset = value; }
		}

		#endregion Fields, Properties

		/// <summary>
		/// Starts a new <see cref="MovingAverage"/> class, including the first
		/// probing.
		/// </summary>
		/// <param name="probingScheduler">The scheduler to use to moniter the *"reading function"*.</param>
		/// <param name="getReading">The reading function.</param>
		/// <param name="samplingPeriod">Optional: The period between *samples* gathering. Default: **250** ms</param>
		/// <param name="withPeak">Optional: If the *peak* of the stat must be gathered. Default: <c>false</c></param>
		/// <param name="samplingWindowTimings">Optional: The sampling timings to use to calculate moving averages.</param>
		/// <example>
		/// Starting the probing will neglict the first moving average stat until
		/// enough measures got taken to fill the first window.
		/// <code>
		/// new MovingAverage(
		///   TaskPoolScheduler.Default,
		///   () => GC.GetTotalMemory(true),
		///   withPeak: true,
		///   samplingWindowTimings: new[] { 1000, 15000, 30000, 60000 }
		/// ).RunningStats
		/// .Subscribe(stats => Console.WriteLine(string.Join(" / ", stats)));
		/// </code>
		/// 
		/// This will produce measures in KB (since it by default neglict the first "garbage", [then] fills with the peak measure, and [then] stocks):
		/// <code>
		/// 148314/159096/14827.2 -> First peak is not representing the 1s window yet
		/// 154294/166184/15023.2
		/// 157586/175048/15223.6
		/// 160314/184155.75/15142.6
		/// 161318/191876.75/15283.8
		/// 156778/191876.75/15183.4
		/// 156846/191876.75/15243 -> First peak is not (anymore) representing the 1s window
		/// 157099/191876.75/15298.6
		/// 157434.5/191876.75/15209.4
		/// 157562/191876.75/15251.8
		/// 157491/191876.75/15093.4
		/// 157171.5/191876.75/15232.2
		/// 136102.2/191876.75/15212.8
		/// 127198.5/191876.75/15188.6
		/// 123688.8/191876.75/15241.4
		/// 123245.4/191876.75/15083.4
		/// 128893.2/191876.75/15283.8 -> We stopped GC Garbage, peaks won't be reprensentatives anymore
		/// 131215.8/186950.333333333/15165.4 -> The peak windows value progressively goes down, while we use the bootom peak
		/// 135246.8/158181.25/15257.4
		/// 140303.4/160716.75/15128.6
		/// 145165.2/169783.25/15240.2
		/// 148532.4/180897.25/15100.8
		/// 153856.8/192711.25/15254.8
		/// 154529.4/192711.25/15151.4 -> We simulate a stream and watch the moving averages peak going independently down
		/// 154952.4/192711.25/15210.6
		/// 155128.2/192711.25/15093.8
		/// 155231.4/192711.25/15266.6
		/// 150109.2/192711.25/15102
		/// 146504.4/192711.25/15253.6
		/// 151597.8/143292.25/15167.8 -> The *1* windown bucket will drain out "garbage", the larger ones taking more cycles
		/// 156357.6/112921.5/15118.2
		/// 155655/100358.5/15265.6
		/// 156122.4/157268/15110.8
		/// 157401/188204.5/15235.8
		/// 157021.2/192711.25/15095.8
		/// 153677.4/192711.25/15182.6 -> The global peak is egalized in all windows
		/// 154218.6/129677.75/15257.2
		/// 156654/113526.75/15152
		/// 157018.4/101019/15286
		/// 157029.6/156160/15109
		/// 150580.8/186271.75/15229.8
		/// 147132.6/192711.25/15080.2 -> The global peak is egalized because drained out
		/// 151614/143379/15265.4
		/// 156090.6/108010.75/15109.4
		/// 156760.2/85778.5/15221.2
		/// 157012.8/131186.75/15069.2
		/// 157127.4/180175/15246.4
		/// 153403.8/188251.25/15104.4
		/// 154060.8/190262.25/15259.8
		/// 155695.8/191096.75/15097.8
		/// 155321.4/191491.75/15292.8
		/// 155256.6/191707.75/15204
		/// 155181.6/191809.75/15110.2 -> Nothing more than a stablized stream
		/// </code>
		/// </example>
		public MovingAverage(
			IScheduler probingScheduler,
			Func<double> getReading,
			int samplingPeriod = 250,
			bool withPeak = false,
			params int[] samplingWindowTimings
			)
		{
			_probingScheduler = probingScheduler;
			_samplingPeriod = TimeSpan.FromMilliseconds(samplingPeriod);
			_getReading = getReading;
			_withPeak = withPeak;

			if (samplingWindowTimings == null || !samplingWindowTimings.Any())
			{
				samplingWindowTimings = new[] { 1000, 5000, 15000 };
			}
			else
			{
				samplingWindowTimings = samplingWindowTimings.OrderBy(x => x).ToArray();
			}

			// Probing Window Sizes
			_samplingWindowSizes = samplingWindowTimings.Select(x => x / samplingPeriod).Distinct().ToArray();

			_numberOfSamples = (samplingWindowTimings.Max() / samplingPeriod) + 2;
			_samples = new Sample[_numberOfSamples];
			_sumPerWindows = new double[_samplingWindowSizes.Length];

			// Probing
			ScheduleNextProbe();
			// Ensure that getReading (starts) up
			_getReading();
		}

		/// <summary>
		/// Gets the *running stats* i.e. an observable of calculated moving averages.
		/// </summary>
		public IObservable<double[]> RunningStats
		{
			get { return _runningStats.AsObservable(); }
		}

		private void ScheduleNextProbe()
		{
			// Ensure that we were not disposed
			if (_disposable.IsDisposed) return;

			_disposable.Disposable = _probingScheduler.Schedule(this._samplingPeriod, Probe);
		}

		private void Probe()
		{
			var readingTime = _probingScheduler.Now;
			var currentSamplingIndex = _nextSampleIndex++;

			if (_nextSampleIndex == _numberOfSamples)
			{
				_nextSampleIndex = 0;
			}

			// Fetch value
			var val = _getReading();

			// Store the sample
			_samples[currentSamplingIndex].ReadingTime = readingTime.Ticks;
			_samples[currentSamplingIndex].Value = val;

			bool isFirstRun = _samples[_numberOfSamples - 1].ReadingTime == 0;
			var cntSW = _samplingWindowSizes.Length;

			// Calculate and acc sums in one pass without modulo division
			double[] val_stats;

			if (_withPeak)
			{
				val_stats = new double[cntSW + 1];

				if (val > _peak)
				{
					_peak = val;
				}
				// Adds the peak as last stats
				val_stats[cntSW] = _peak;
			}
			else
			{
				val_stats = new double[cntSW];
			}

			if (isFirstRun)
			{
				for (int wi = 0; wi < cntSW; wi++)
				{
					var swindow = _samplingWindowSizes[wi];
					_sumPerWindows[wi] += val;
					var prev_sampl_idx = currentSamplingIndex - swindow;
					if (prev_sampl_idx >= 0)
					{
						_sumPerWindows[wi] -= _samples[prev_sampl_idx].Value;
					}
					// At 'start-time' we have filled only 1..(_nextSampleIndex+1) buckets
					val_stats[wi] = _sumPerWindows[wi] / (Math.Min(_nextSampleIndex, swindow));
				}
			}
			else
			{
				for (int wi = 0; wi < cntSW; wi++)
				{
					var swindow = _samplingWindowSizes[wi];
					_sumPerWindows[wi] += val;
					var prev_sampl_idx = currentSamplingIndex - swindow;
					if (prev_sampl_idx < 0)
					{
						prev_sampl_idx = prev_sampl_idx + _numberOfSamples;
					}
					_sumPerWindows[wi] -= _samples[prev_sampl_idx].Value;
					val_stats[wi] = _sumPerWindows[wi] / swindow;
				}

				// Sums reset to prevent errors accumulation
				if (--_nextReset < 1)
				{
					for (int wi = 0; wi < cntSW; wi++)
					{
						_sumPerWindows[wi] = 0;
						for (var n = 0; n < _samplingWindowSizes[wi]; n++)
						{
							var prev_sampl_idx = currentSamplingIndex - n;
							if (prev_sampl_idx < 0)
							{
								prev_sampl_idx = prev_sampl_idx + _numberOfSamples;
							}
							_sumPerWindows[wi] += _samples[prev_sampl_idx].Value;
						}
					}
					_nextReset = ResetOnCount;
				}
			}

			lock (_statsGate)
			{
				if (_disposable.IsDisposed) return;
				_runningStats.OnNext(val_stats);
			}

			// ReSharper disable once ExceptionNotDocumented
			ScheduleNextProbe();
		}

		public void Dispose()
		{
			_disposable.Dispose();
			lock (_statsGate)
			{
				_runningStats.OnCompleted();
				_runningStats.Dispose();
			}
		}

		#region Structs
		[DebuggerDisplay("{ReadingTime}: {Value}")]
		private struct Sample
		{
			internal long ReadingTime;
			internal double Value;
		}
		#endregion
	}
}
