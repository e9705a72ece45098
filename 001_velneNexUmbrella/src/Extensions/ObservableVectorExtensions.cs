/*
 * Adapts the VectorChanged event of an observable vector into an Rx observable, pairing each
 * sender with its change arguments.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Windows.Foundation.Collections;

namespace velneNex.Umbrella.Extensions
{
	public static class ObservableVectorExtensions
	{
		/// <summary>
		/// The changes of the vector, with the vector as sender.
		/// </summary>
		public static IObservable<EventPattern<IObservableVector<T>, IVectorChangedEventArgs>> ObserveVectorChanged<T>(this IObservableVector<T> source)
		{
			// The first lambda adapts the Rx callback to VectorChangedEventHandler; the other two
			// attach and detach it.
			return Observable.FromEvent<VectorChangedEventHandler<T>, EventPattern<IObservableVector<T>, IVectorChangedEventArgs>>(
				h => (s, e) => h(new EventPattern<IObservableVector<T>, IVectorChangedEventArgs>(s, e)),
				h => source.VectorChanged += h,
				h => source.VectorChanged -= h);
		}
	}
}
