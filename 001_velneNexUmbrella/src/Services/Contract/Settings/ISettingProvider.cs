using System;
using System.Reactive;

namespace velneNex.Umbrella.Services.Contract.Settings
{
	/// <summary>
	/// Where settings are stored, by name. Reading a missing name completes with no value.
	/// </summary>
	public interface ISettingProvider : IDisposable
	{
		IAsyncValue<T> GetValue<T>(string name);

		IAsyncValue<Unit> SetValue<T>(string name, T value);
	}
}
