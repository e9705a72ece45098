using System;
using Android.App;

namespace Umbrella.Services.Android.Navigation
{
	/// <summary>
	/// Follows the life cycle of the Android activities of the application.
	/// </summary>
	public interface IActivityTracker
	{
		IObservable<Activity> ObservePause();

		IObservable<Activity> ObserveResume();

		IObservable<Activity> ObserveDestroyed();
	}
}
