/*
 * Simple IVectorChangedEventArgs implementation holding the change kind and the index it applies
 * to, both set in the constructor.
 */
namespace velneNex.Umbrella.Extensions
{
	using Windows.Foundation.Collections;

	public class VectorChangedEventArgs : IVectorChangedEventArgs
	{
		public VectorChangedEventArgs(CollectionChange collectionChange, uint index)
		{
			this.CollectionChange = collectionChange;
			this.Index = index;
		}

		public CollectionChange CollectionChange { get; private set; }

		public uint Index { get; private set; }
	}
}
