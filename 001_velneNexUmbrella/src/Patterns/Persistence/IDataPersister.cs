/*
 * Asynchronous persistence of a single reference-type entity: save, load, and update through a
 * delegate that receives the entity and a transaction context, each call cancellable.
 */
using System.Threading.Tasks;

namespace velneNex.Umbrella.Patterns.Persistence
{
	public interface IDataPersister<TEntity> where TEntity : class
	{
		System.Threading.Tasks.Task Save(System.Threading.CancellationToken ct, TEntity data);

		System.Threading.Tasks.Task<TEntity> Load(System.Threading.CancellationToken ct);

		System.Threading.Tasks.Task<TEntity> Update(System.Threading.CancellationToken ct, DataPersisterUpdaterWithContext<TEntity> updater);
	}
}
