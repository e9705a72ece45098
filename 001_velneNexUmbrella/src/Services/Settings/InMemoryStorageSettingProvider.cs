namespace velneNex.Umbrella.Services.Settings
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Concurrency;
#if NETFX_CORE
	using Windows.Storage;
#endif
	using velneNex.Umbrella.Concurrency;

	public class InMemoryStorageSettingProvider : SettingProviderBase
	{
		private readonly object _storageLock = new object();
		private IDictionary<string, object> _dictionary = new Dictionary<string, object>();

		public InMemoryStorageSettingProvider(IScheduler accessScheduler)
			: base(accessScheduler)
		{
		}

		protected override bool InternalGetValue<T>(string name, out T value)
		{
			lock (_storageLock)
			{
				object _value;

				if (_dictionary.TryGetValue(name, out _value))
				{
					value = (T)_value;
					return true;
				}
				else
				{
					value = default(T);
					return false;
				}
			}
		}

		protected override void InternalSetValue<T>(string name, T value)
		{
			lock (_storageLock)
			{
				_dictionary[name] = value;
			}
		}

		protected override IAsyncValue<string[]> InternalGetAllKeys()
		{
			// Linq to Objects direct... Note: we don't return the iterator itself since it points to the dico,
			// so if we figure out we may clear the dico after that, it may break!
			lock (_storageLock)
			{
				return AsyncValue.Return(_dictionary.Keys.ToArray(), Schedulers.Default);
			}
		}
	}
}
