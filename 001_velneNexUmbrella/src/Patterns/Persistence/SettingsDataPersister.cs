/*
 * Reads and writes one value of T under a single key in a settings service, with every operation
 * serialized by one async lock. Update runs load, updater and save inside the same lock, so no
 * other Load, Save or Update on this instance can interleave with it.
 */
using System;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract.Settings;
using velneNex.Umbrella.Threading;

namespace velneNex.Umbrella.Patterns.Persistence
{
	public class SettingsDataPersister<TKey, T> : IDataPersister<T> where T : class
	{
		private readonly AsyncLock _lock = new AsyncLock();
		private readonly ISettingsService<TKey> _settingsService;
		private readonly TKey _key;

		public SettingsDataPersister(ISettingsService<TKey> settingsService, TKey key)
		{
			_settingsService = settingsService.Validation().NotNull("settingsService");
			_key = key;
		}

		public async Task<T> Load(CancellationToken ct)
		{
			using (await _lock.LockAsync(ct))
			{
				return await InnerLoad(ct);
			}
		}

		public async Task Save(CancellationToken ct, T data)
		{
			using (await _lock.LockAsync(ct))
			{
				await InnerSave(ct, data);
			}
		}

		public async Task<T> Update(CancellationToken ct, DataPersisterUpdaterWithContext<T> updater)
		{
			using (await _lock.LockAsync(ct))
			{
				var data = await InnerLoad(ct);
				var context = new DataPersisterTransactionContext();
				var newValue = updater(data, context);
				// Without Commit, the updater's result is discarded and the loaded value is
				// returned unchanged.
				if (context.IsCommitted)
				{
					await InnerSave(ct, newValue);

					return newValue;
				}
				return data;
			}
		}

		private Task<T> InnerLoad(CancellationToken ct)
		{
			// A missing key yields default(T), which is null because T is a class, so callers and
			// updaters must accept null.
			return _settingsService.GetValue(_key, () => default(T))
						.FirstAsync(ct);
		}

		private Task InnerSave(CancellationToken ct, T data)
		{
			return _settingsService.SetValue(_key, data)
						.ToTask(ct);
		}
	}
}
