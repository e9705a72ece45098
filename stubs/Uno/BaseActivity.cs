/*
 * Stand-in for Uno's BaseActivity, not the platform: an activity whose configuration changes can
 * be observed.
 */
using global::System;
using global::System.Collections.Generic;
using global::Android.Content.Res;

namespace Uno.UI
{
	/// <summary>
	/// After the base handler, each configuration change goes to the observers subscribed through
	/// ObserveConfigurationChanged, read from a copy taken under the lock so one may unsubscribe
	/// during notification.
	/// </summary>
	public class BaseActivity : global::Android.App.Activity
	{
		private readonly List<IObserver<Configuration>> _observers = new List<IObserver<Configuration>>();

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			IObserver<Configuration>[] observers;
			lock (_observers)
			{
				observers = _observers.ToArray();
			}
			foreach (var observer in observers)
			{
				observer.OnNext(newConfig);
			}
		}

		public IObservable<Configuration> ObserveConfigurationChanged() => new ConfigurationChanged(this);

		private class ConfigurationChanged : IObservable<Configuration>
		{
			private readonly BaseActivity _owner;

			public ConfigurationChanged(BaseActivity owner)
			{
				_owner = owner;
			}

			public IDisposable Subscribe(IObserver<Configuration> observer)
			{
				lock (_owner._observers)
				{
					_owner._observers.Add(observer);
				}
				return new Unsubscriber(() =>
				{
					lock (_owner._observers)
					{
						_owner._observers.Remove(observer);
					}
				});
			}
		}

		private class Unsubscriber : IDisposable
		{
			private Action _dispose;

			public Unsubscriber(Action dispose)
			{
				_dispose = dispose;
			}

			public void Dispose()
			{
				global::System.Threading.Interlocked.Exchange(ref _dispose, null)?.Invoke();
			}
		}
	}
}
