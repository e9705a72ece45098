/*
 * Stores named call-context data so that it follows work posted through a scheduler-backed
 * SynchronizationContext. LogicalCallContext forwards to a replaceable store. The default store
 * uses the current SynchronizationContext when that context also implements ILogicalContextStore,
 * and otherwise uses a per-thread dictionary. SchedulerSynchronizationContext takes the slots of
 * the context current at its construction and sets itself as current while a callback runs. Its
 * slot collection is replaced on each write rather than modified in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using velneNex.Umbrella.Threading;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Collections;

namespace velneNex.Umbrella.Concurrency
{
	public class LogicalCallContext
	{
		static LogicalCallContext()
		{
			Provider = new SchedulerSynchronizationContextStore();
		}

		/// <summary>
		/// Gets or sets the source of root data.
		/// </summary>
		/// <remarks>
		/// This method is mainly for unit testing purpose, and should be used with precaution.
		/// </remarks>
		public static ILogicalContextStore Provider { get; set; }
		
		public static void SetData(string name, Func<ICallContextData, ICallContextData> dataUpdater)
			=> Provider.SetDataSlot(name, dataUpdater);

		public static T FindData<T>(string name)
			where T : ICallContextData
		{
			return Provider.FindDataSlot<T>(name);
		}
	}


	/// <summary>
	/// A "simple" implementation of the ILogicalContextStore using specialized SynchronizationContext.
	/// </summary>
	public class SchedulerSynchronizationContextStore : ILogicalContextStore
	{
		[ThreadStatic]
		private static SynchronizedDictionary<string, ICallContextData> _fallbackStore;

		internal SchedulerSynchronizationContextStore() { }

		private SynchronizedDictionary<string, ICallContextData> Store
		{
			get
			{
				if (_fallbackStore == null)
				{
					_fallbackStore = new SynchronizedDictionary<string, ICallContextData>();
				}

				return _fallbackStore;
			}
		}

		#region ILogicalContextInfo
		public void SetDataSlot(string name, Func<ICallContextData, ICallContextData> dataUpdater)
		{
			// A logical-store synchronization context on this thread takes precedence over the
			// fallback dictionary.
			var store = SynchronizationContext.Current as ILogicalContextStore;
			if (store != null)
			{
				store.SetDataSlot(name, dataUpdater);
				return;
			}

			// The updater receives the current value, or null when the name is not stored, and its
			// result replaces that value.
			Store[name] = dataUpdater(Store.GetValueOrDefault(name));
		}

		public T FindDataSlot<T>(string name)
			where T : ICallContextData
		{
			var store = SynchronizationContext.Current as ILogicalContextStore;
			if (store != null)
			{
				return store.FindDataSlot<T>(name);
			}

			var value = Store.GetValueOrDefault(name);
			return (T)value;
		}

		public IEnumerable<KeyValuePair<string, ICallContextData>> Values
		{
			get
			{
				var store = SynchronizationContext.Current as ILogicalContextStore;
				if (store != null)
				{
					return store.Values;
				}

				return Store
					.Select(p => new KeyValuePair<string, ICallContextData>(p.Key, p.Value))
					.ToArray(); // Create a copy since we will use it from another UI
			}
		}
		#endregion
	}

	/// <summary>
	/// A synchronization context implementation which uses a scheduler.
	/// </summary>
	public class SchedulerSynchronizationContext : SynchronizationContext, ILogicalContextStore
	{
		private IScheduler _source;
		private IEnumerable<KeyValuePair<string, ICallContextData>> _dataSlots;

		public SchedulerSynchronizationContext(IScheduler source)
        {
            _source = source;
			// Snapshot of the caller's slots; later writes in the caller's context replace that
			// context's own collection and do not reach this one.
			_dataSlots = CaptureLogicalContextStore();
        }

		private IEnumerable<KeyValuePair<string, ICallContextData>> CaptureLogicalContextStore()
		{
			var store = SynchronizationContext.Current as ILogicalContextStore;
			if (store != null)
			{
				return store.Values;
			}
			else
			{
				return new KeyValuePair<string, ICallContextData>[0];
			}
		}

		#region SynchronizationContext implementation (overrides)
		public override void OperationCompleted()
        {
            base.OperationCompleted();
        }

        public override void OperationStarted()
        {
            base.OperationStarted();
        }

        public override SynchronizationContext CreateCopy()
        {
            // The copy starts with the same slot collection; a write on either one replaces only
            // its own field.
            return new SchedulerSynchronizationContext(_source) { _dataSlots = _dataSlots };
        }

		public override void Post(SendOrPostCallback d, object state)
		{
			_source.Schedule(() =>
			{
				// Setting this context as current for the callback is what lets FindData and
				// SetData inside it reach these slots.
				using (SynchronizatioContextHelper.ScopedSet(this))
				{
					d(state);
				}
			});
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			// When already inside this context, the callback runs directly instead of being
			// scheduled and waited for.
			if (SynchronizationContext.Current == this)
			{
				d(state);
				return;
			}

			var gate = new object();
			var isDone = false;
			Exception ex = null;
			_source.Schedule(() =>
			{
				try
				{
					using (SynchronizatioContextHelper.ScopedSet(this))
					{
						d(state);
					}
				}
				catch (Exception e)
				{
					ex = e;
				}
				finally
				{
					lock (gate)
					{
						isDone = true;
						Monitor.Pulse(gate);
					}
				}
			});

			// Blocks the calling thread until the scheduled callback has finished, then rethrows
			// on this thread any exception the callback raised.
			lock (gate)
			{
				while (!isDone)
				{
					Monitor.Wait(gate);
				}
			}

			if (ex != null)
			{
				throw ex;
			}
		}
		#endregion

		#region ILogicalContextStore Implementation
		void ILogicalContextStore.SetDataSlot(string name, Func<ICallContextData, ICallContextData> dataUpdater)
		{
			Funcs.TransactionalUpdate(ref _dataSlots, original =>
			{
				var result = original.ToList();

				int? index = null;
				// If the name appears more than once, the last match is the one updated.
				for (int i = 0; i < result.Count; i++)
				{
					if (result[i].Key == name)
					{
						index = i;
					}
				}

				// A null index compares as false, so a missing name passes null to the updater.
				var val = dataUpdater(index >= 0 ? result[index.Value].Value : null);
				var slot = new KeyValuePair<string, ICallContextData>(name, val);

				if (index.HasValue)
				{
					result[index.Value] = slot;
				}
				else
				{
					result.Add(slot);
				}

				return result.ToArray();
			});
		}

		T ILogicalContextStore.FindDataSlot<T>(string name)
		{
			// Returns the first slot with the name, or default when none matches.
			foreach (var p in _dataSlots)
			{
				if (p.Key == name)
				{
					return (T)p.Value;
				}
			}

			return default(T);
		}

		IEnumerable<KeyValuePair<string, ICallContextData>> ILogicalContextStore.Values
		{
			get { return _dataSlots; }
		}
		#endregion
	}
}
