/*
 * Wraps a string-keyed setting provider with typed keys, turning each key into a provider name
 * through ToString. A read returns an observable that first yields the stored value (or, when
 * nothing is stored and a default is given, saves and yields the default) and then every later
 * value written through SetValue for that key. Writes go to the provider, and only after it
 * reports success is the key and value pushed through a shared subject that every open read
 * filters by key. Reads and writes are wrapped in activity tracing when the static trace provider
 * is enabled.
 */
namespace velneNex.Umbrella.Services.Settings
{
	using System;
	using System.Linq;
	using System.Reactive;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using velneNex.Umbrella.Diagnostics;
	using velneNex.Umbrella.Diagnostics.Eventing;
	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Services.Contract.Settings;
	using System.Reactive.Subjects;
	using Reactive = System.Reactive.Linq.Observable;

	public class SettingsService<TKey> : ISettingsService<TKey>, IDisposable
	{
		private readonly IScheduler _scheduler;
		private ISettingProvider _provider;
		/// <summary>
		/// Carries each successful write from SetValue to all live GetValue streams; Dispose ends
		/// it.
		/// </summary>
		private readonly Subject<Tuple<TKey, object>> _settingsUpdate = new Subject<Tuple<TKey, object>>();

		public SettingsService(ISettingProvider provider, IScheduler scheduler)
		{
			_scheduler = scheduler;
			_provider = provider;
		}

		public IObservable<TValue> GetValue<TValue>(TKey key, Func<IAsyncValue<TValue>> defaultSelector = null)
		{
			var valueUpdated = _provider.GetValue<TValue>(key.ToString());

			if (_trace.IsEnabled)
			{
				valueUpdated = valueUpdated.TraceActivity(_trace, 1, 1, 2, new[] { key.ToString() });
			}

			var defaultValue = defaultSelector.SelectOrDefault(selector => selector());
			if (defaultValue != null)
			{
				// When the provider yields nothing, the default is saved through SetValue and then
				// emitted, so the next read finds it stored.
				var dftvalue = defaultValue.SelectValue(
					value => this.SetValue(key, value)
					.Select(_ => value)
				);
				valueUpdated = valueUpdated.WhenEmpty(dftvalue).AsAsyncValue();
			}

			// The cast throws InvalidCastException if the same key was last written with another
			// value type.
			return Reactive.Merge<TValue>(
				valueUpdated,
				_settingsUpdate.Where(u => u.T.Equals(key)).Select(u => (TValue)u.U),
				_scheduler
			);
		}

		/// <summary>
		/// Wraps the plain default selector so its call runs on _scheduler, then reuses the async
		/// overload.
		/// </summary>
		public IObservable<TValue> GetValue<TValue>(TKey key, Func<TValue> defaultSelector = null)
		{
			return GetValue<TValue>(key, defaultSelector.SelectOrDefault(selector => () => AsyncValue.DeferredStart(() => selector(), _scheduler)));
		}

		public IAsyncValue<Unit> SetValue<T>(TKey key, T value)
		{
			// The notice sits in Do after the provider's write, so a failed write notifies no
			// reader.
			var setValue = _provider.SetValue(key.ToString(), value)
				.Do(_ => _settingsUpdate.OnNext(new Tuple<TKey, object> { T = key, U = value }))
				.AsAsyncValue();

			if (_trace.IsEnabled)
			{
				setValue = setValue.TraceActivity(_trace, 1, 1, 2, new[] { key.ToString() });
			}

			return setValue;
		}

		public void Dispose()
		{
			_settingsUpdate.Dispose();
		}

		public IAsyncValue<TKey[]> GetAllKeys(Func<string, TKey> stringToTKeyConverter = null)
		{
			// Without a converter each name is cast through object, which works only when TKey is
			// string or object; an enum key, for example, needs a parser passed in.
			return _provider
				.GetAllKeys()
				.Select(allKeysAsString =>
					allKeysAsString
						.Select(keyAsString => stringToTKeyConverter == null ? (TKey)(object)keyAsString : stringToTKeyConverter(keyAsString))
						.ToArray()
				);
		}

		public static class TraceProvider
		{
			public static readonly Guid Id = Guid.Parse("{13A6AA1F-6436-4D2B-9EB3-73E415CB0AF8}");
		}

		/// <summary>
		/// Being static in a generic class, one field exists per TKey, all looked up with the same
		/// Id.
		/// </summary>
		static readonly IEventProvider _trace = Tracing.Get(TraceProvider.Id);
	}
}
