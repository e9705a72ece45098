/*
 * The dynamic properties of a view model, behind its indexer. A property is registered on first
 * use; each value it publishes is kept as its last value and reported through PropertyChanged, on
 * the dispatcher once one is set. Names that are not registered are first asked to the on-demand
 * providers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Properties are looked up by name in a concurrent dictionary, and the on-demand providers are
	/// kept in a list that is locked on itself.
	/// </summary>
	internal sealed class DynamicProperties : IDynamicProperties, IDisposable
	{
		private readonly ViewModelBase _owner;
		private readonly ConcurrentDictionary<string, DynamicProperty> _properties = new ConcurrentDictionary<string, DynamicProperty>();
		private readonly List<IOnDemandDynamicPropertyProvider> _providers = new List<IOnDemandDynamicPropertyProvider>();
		/// <summary>
		/// This stays null until SetDispatcher is called, and while it is null, changes are
		/// reported on the publishing thread.
		/// </summary>
		private IScheduler _dispatcher;

		public DynamicProperties(ViewModelBase owner)
		{
			_owner = owner;
		}

		public event Action<string> PropertyChanged;

		public IEnumerable<IDynamicProperty> Properties
		{
			get { return _properties.Values.ToArray(); }
		}

		public void SetDispatcher(IScheduler dispatcher)
		{
			_dispatcher = dispatcher;
		}

		public IDynamicProperty Register(string name)
		{
			return GetOrRegister(name);
		}

		private DynamicProperty GetOrRegister(string name)
		{
			return _properties.GetOrAdd(name, key =>
			{
				DynamicProperty property = null;
				// The callback passed to each property removes its key from the dictionary, so the
				// next use of that name registers a new property.
				property = new DynamicProperty(key, () => _properties.TryRemove(key, out property), _owner.ThreadPoolScheduler);
				property.PropertyChanged += OnPropertyChanged;
				return property;
			});
		}

		public void Register(IOnDemandDynamicPropertyProvider provider)
		{
			lock (_providers)
			{
				_providers.Add(provider);
			}
		}

		private void OnPropertyChanged(DynamicProperty property, PropertyChangedMessage message)
		{
			// LastValue is stored before PropertyChanged is raised, so a handler that reads the
			// indexer already gets the new value.
			property.LastValue = message.Value;

			var dispatcher = _dispatcher;
			// The event is scheduled on the dispatcher only when one is set and the caller is off
			// the main dispatcher thread; otherwise it is raised at once.
			if (dispatcher != null && !DesignTimeHelper.HasDispatcherAccess)
			{
				dispatcher.Schedule(() => PropertyChanged?.Invoke(property.Name));
			}
			else
			{
				PropertyChanged?.Invoke(property.Name);
			}
		}

		private IOnDemandDynamicPropertyProvider[] Providers
		{
			get
			{
				lock (_providers)
				{
					// A copy is taken under the lock, so callers can loop over it while Register
					// or Dispose change the list.
					return _providers.ToArray();
				}
			}
		}

		public object this[string name]
		{
			get
			{
				DynamicProperty property;
				if (!_properties.TryGetValue(name, out property))
				{
					// An unregistered name goes to the providers in registration order, and the
					// first one that answers gives the value without registering a property.
					foreach (var provider in Providers)
					{
						object value;
						if (provider.TryGetValue(this, name, out value))
						{
							return value;
						}
					}
					property = GetOrRegister(name);
				}
				return property.LastValue;
			}
			set
			{
				DynamicProperty property;
				if (!_properties.TryGetValue(name, out property))
				{
					// Any stops at the first provider that accepts the value, and only when none
					// accepts it is the name registered and set.
					if (Providers.Any(provider => provider.TrySetValue(this, name, value)))
					{
						return;
					}
					property = GetOrRegister(name);
				}
				property.SetValue(value);
			}
		}

		public void Dispose()
		{
			foreach (var property in _properties.Values)
			{
				// The handlers are detached before the dictionary is cleared, so properties held
				// elsewhere no longer notify through this instance.
				property.PropertyChanged -= OnPropertyChanged;
			}
			_properties.Clear();
			lock (_providers)
			{
				_providers.Clear();
			}
		}
	}
}
