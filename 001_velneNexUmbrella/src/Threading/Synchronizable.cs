namespace velneNex.Umbrella.Threading
{
	/// <summary>
	/// Gives an instance an exclusive lock.
	/// </summary>
	public class Synchronizable<T> : ISynchronizable<T>
	{
		public Synchronizable(T instance)
		{
			Lock = new SynchronizableExclusiveLock<T>(instance);
		}

		public ISynchronizableLock<T> Lock { get; private set; }
	}
}
