/*
 * Wraps any observable as an IAsyncValue and can cut it to its first item, so that a source with
 * several items still yields one result and completes.
 */
using System;
using System.Reactive.Linq;

namespace velneNex.Umbrella
{
	/// <summary>
	/// Simple decorator to an IObservable which force the IObserable to behave as an IAsyncValue.
	/// </summary>
	/// <typeparam name="T">Type of source.</typeparam>
	internal class AsyncValueDecorator<T> : IAsyncValue<T>
	{
		private readonly IObservable<T> _source;

		internal AsyncValueDecorator(IObservable<T> source, bool addTake1)
		{
			if (source == null) throw new ArgumentNullException("source");

			// Take(1) completes right after the first item and unsubscribes from the source.
			_source = addTake1
				? source.Take(1)
				: source;
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			return _source.Subscribe(observer);
		}
	}
}
