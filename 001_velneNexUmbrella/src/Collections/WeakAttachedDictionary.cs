namespace velneNex.Umbrella.Collections
{
	/// <summary>
	/// Values attached to owners that they do not keep alive.
	/// </summary>
	public class WeakAttachedDictionary<TOwner, TKey> : UnsafeWeakAttachedDictionary<TOwner, TKey>
		where TOwner : class
		where TKey : class
	{
	}
}
