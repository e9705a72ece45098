/*
 * Keeps settings in a dictionary guarded by a lock. Values live only for the lifetime of the
 * instance and are stored as objects without serialization.
 */
using System.Collections.Generic;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Services.Settings
{
	/// <summary>
	/// Provides a <see cref="ISettingProvider"/> that stores value in a <see cref="Dictionary{TKey,TValue}"/>.
	/// </summary>
	/// <remarks>This provider should not be used for long term settings (as the settings will be lost as soon as the application stop).</remarks>
	public class InMemoryStorageSettingProvider : SettingProviderBase
	{
		/// <summary>
		/// Guards _dictionary. The base class's lock is private, so this class keeps its own.
		/// </summary>
		private readonly object _storageLock = new object();
		private readonly IScheduler _saveScheduler;
		private IDictionary<string, object> _dictionary = new Dictionary<string, object>();

		/// <inheritdoc />
		public InMemoryStorageSettingProvider(IScheduler accessScheduler)
			: base(accessScheduler)
		{
		}

		/// <inheritdoc />
		protected override bool InternalGetValue<T>(string name, out T value)
		{
			lock (_storageLock)
			{
				object storedValue;
				if (_dictionary.TryGetValue(name, out storedValue))
				{
					// The value is returned as stored. Reading with a type other than the one
					// written throws InvalidCastException.
					value = (T)storedValue;
					return true;
				}
				else
				{
					value = default(T);
					return false;
				}
			}
		}

		/// <inheritdoc />
		protected override void InternalSetValue<T>(string name, T value)
		{
			lock (_storageLock)
			{
				// The indexer overwrites any existing value for the same name.
				_dictionary[name] = value;
			}
		}
	}
}
