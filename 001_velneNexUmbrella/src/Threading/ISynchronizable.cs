namespace velneNex.Umbrella.Threading
{
	/// <summary>
	/// An instance whose access goes through a lock.
	/// </summary>
	public interface ISynchronizable<T>
	{
		ISynchronizableLock<T> Lock { get; }
	}
}
