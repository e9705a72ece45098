/*
 * One place for the library to get its default scheduler, which a settable provider can replace.
 */
using System.Reactive.Concurrency;
using System.ComponentModel;

namespace velneNex.Umbrella.Concurrency
{
	public static class Schedulers
	{
		static IScheduler _default = Scheduler.Default;
		static ISchedulersProvider _provider = null;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static ISchedulersProvider Provider
		{
			get { return _provider; }
			set { _provider = value; }
		}

		public static IScheduler Default
		{
			get
			{
				// With no provider set, each read falls back to Rx's Scheduler.Default.
				if (_provider == null) return Scheduler.Default;
				return _provider.Default;
			}
		}

		/// <summary>
		/// The dispatcher scheduler when called on the dispatcher's thread, else null.
		/// </summary>
		public static IScheduler FindCurrentDispatcher()
		{
			return _provider.FindCurrentDispatcher();
		}
	}
}
