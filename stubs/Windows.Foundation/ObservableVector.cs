/*
 * Stand-in for Windows.Foundation.Collections.IObservableVector, not the platform: a list that
 * tells of its changes.
 */
using global::System.Collections.Generic;

namespace Windows.Foundation.Collections
{
	public delegate void VectorChangedEventHandler<T>(IObservableVector<T> sender, IVectorChangedEventArgs @event);

	public interface IObservableVector<T> : IList<T>
	{
		event VectorChangedEventHandler<T> VectorChanged;
	}
}
