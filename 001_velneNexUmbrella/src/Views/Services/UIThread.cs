namespace velneNex.Umbrella.Views.Services
{
	using System.Reactive.Concurrency;

	using Microsoft.Practices.ServiceLocation;
	using velneNex.Umbrella.Concurrency;

	/// <summary>
	/// This static class provides access to a scheduler running on the native UI message pump/window.
	/// </summary>
	public static class UIThread
	{
		private static IScheduler _current;
		private static IScheduler _batchedCurrent;

		/// <summary>
		/// Gets the current UI thread scheduler, as registered in the service locator.
		/// </summary>
		public static IScheduler Current
			=> _current ?? (_current = ServiceLocator.Current.GetInstance<IScheduler>("UIThread"));

		/// <summary>
		/// Gets the batched current.
		/// </summary>
		public static IScheduler BatchedCurrent
			=> _batchedCurrent ?? (_batchedCurrent = new BatchScheduler(Current));
	}
}
