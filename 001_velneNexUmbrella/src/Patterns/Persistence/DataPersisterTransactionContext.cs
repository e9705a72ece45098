/*
 * A flag that the updater in SettingsDataPersister.Update sets through Commit; Update saves the
 * new value only when it is set.
 */
namespace velneNex.Umbrella.Patterns.Persistence
{
	public class DataPersisterTransactionContext
	{
		/// <summary>
		/// Gets a value indicating whether the transaction has been committed.
		/// </summary>
		public bool IsCommitted { get; private set; }

		/// <summary>
		/// Commit the transaction result
		/// </summary>
		public void Commit()
		{
			IsCommitted = true;
		}
	}
}
