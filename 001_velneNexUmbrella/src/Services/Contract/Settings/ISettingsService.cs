using System;
using System.Reactive;

namespace velneNex.Umbrella.Services.Contract.Settings
{
	/// <summary>
	/// Typed settings by key, each observed with its later changes.
	/// </summary>
	public interface ISettingsService<TKey> : IDisposable
	{
		IObservable<TValue> GetValue<TValue>(TKey key, Func<IAsyncValue<TValue>> defaultSelector = null);

		IObservable<TValue> GetValue<TValue>(TKey key, Func<TValue> defaultSelector = null);

		IAsyncValue<Unit> SetValue<T>(TKey key, T value);
	}
}
