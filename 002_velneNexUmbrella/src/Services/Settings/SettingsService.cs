/*
 * Exposes typed settings by key on top of an ISettingProvider. GetValue yields the stored value,
 * or a default that is saved first. It then keeps yielding every later value set for that key
 * through this service, via an internal update subject fed by SetValue.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract.Settings;

namespace velneNex.Umbrella.Services.Settings
{
	/// <summary>
	/// Provides a default <see cref="ISettingsService{TKey}"/> implementation.
	/// </summary>
	public class SettingsService<TKey> : ISettingsService<TKey>
	{
		private readonly IScheduler _scheduler;
		private ISettingProvider _provider;
		/// <summary>
		/// Carries each key and its new value after a successful write. GetValue filters it by key.
		/// </summary>
		private readonly Subject<Tuple<TKey, object>> _settingsUpdate = new Subject<Tuple<TKey, object>>();

		/// <summary>
		/// Creates a <see cref="SettingsService{TKey}"/> for the specified <see cref="ISettingProvider"/>.
		/// </summary>
		public SettingsService(ISettingProvider provider, IScheduler scheduler)
		{
			_scheduler = scheduler;
			_provider = provider;
		}

		/// <inheritdoc />
		public IObservable<TValue> GetValue<TValue>(TKey key, Func<IAsyncValue<TValue>> defaultSelector = null)
		{
			// Keys become provider names through ToString, so two keys with equal ToString text
			// share one setting.
			var getFromProviderAsyncVal_ = _provider.GetValue<TValue>(key.ToString());
			// When a selector is given, its value is first saved through the provider and only then
			// emitted. This way the default is stored for later reads.
			var getFromDefault_ =
				defaultSelector
					.SelectOrDefault(s => s.Invoke())
					?.SelectValue(value => _provider.SetValue(key.ToString(), value).Select(_ => value));
			if (getFromDefault_ != null)
			{
				// The default runs only when the provider completes empty, meaning no value is
				// stored.
				getFromProviderAsyncVal_ = getFromProviderAsyncVal_.WhenEmpty(getFromDefault_).AsAsyncValue();
			}

			// Later updates for the same key are merged in and cast back to TValue, so subscribers
			// see every change, not just the first value.
			return getFromProviderAsyncVal_
				.Merge(
					_settingsUpdate
						.Where(u => u.T.Equals(key))
						.Select(u => (TValue)u.U),
					_scheduler
				);
		}

		/// <inheritdoc />
		public IObservable<TValue> GetValue<TValue>(TKey key, Func<TValue> defaultSelector = null)
		{
			// Wraps the synchronous selector in an async value scheduled on _scheduler, then
			// reuses the async overload.
			return GetValue<TValue>(
				key,
				defaultSelector
					.SelectOrDefault(selector =>
						() =>
						AsyncValue.DeferredStart(
							() => selector()
							, _scheduler)
				)
			);
		}

		/// <inheritdoc />
		public IAsyncValue<Unit> SetValue<T>(TKey key, T value)
		{
			// The update is published only once the provider's write emits, so listeners never see
			// a value that was not stored.
			return _provider.SetValue(key.ToString(), value)
				.Do(_ => _settingsUpdate.OnNext(new Tuple<TKey, object> { T = key, U = value }))
				.AsAsyncValue();
		}

		#region IDisposable

		/// <inheritdoc />
		public void Dispose()
		{
			// Only the update subject is disposed. The provider passed in is left undisposed.
			_settingsUpdate.Dispose();
		}

		#endregion
	}
}
