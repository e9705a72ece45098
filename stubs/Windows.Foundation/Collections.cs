/*
 * Stand-in for the Windows.Foundation.Collections change notification types, not the platform.
 */
namespace Windows.Foundation.Collections
{
	public enum CollectionChange
	{
		Reset,
		ItemInserted,
		ItemRemoved,
		ItemChanged
	}

	public interface IVectorChangedEventArgs
	{
		CollectionChange CollectionChange { get; }

		uint Index { get; }
	}
}
