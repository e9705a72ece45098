/*
 * Stand-in for System.ComponentModel.ICollectionView, which .NET 10 lacks, not the platform: a view
 * of a collection that tells when its current item moves.
 */
namespace System.ComponentModel
{
	public interface ICollectionView
	{
		event global::System.EventHandler CurrentChanged;
	}
}
