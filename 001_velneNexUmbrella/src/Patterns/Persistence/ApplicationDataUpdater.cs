/*
 * Entity update delegates for persistence; one also receives the transaction context, and each
 * returns the entity.
 */
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Patterns.Persistence
{
	public delegate T DataPersisterUpdaterWithContext<T>(T entity, DataPersisterTransactionContext transactionContext);
	public delegate T DataPersisterUpdater<T>(T entity);
}
