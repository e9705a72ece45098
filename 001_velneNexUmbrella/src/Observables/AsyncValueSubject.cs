/*
 * Broadcasts each notification to every current subscriber, kept in a locked list that Dispose
 * clears. Subscribe returns a handle that removes that observer, and notifications go to a
 * snapshot of the list so that observers may unsubscribe while they are being called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Observables
{
	public class AsyncValueSubject<T> : IAsyncValueSubject<T>
	{
		#region private fields
		private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();
		private bool _isDisposed;
		#endregion

		public IDisposable Subscribe(IObserver<T> observer)
		{

			lock (this)
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("AsyncValueSubject");
				}

				_observers.Add(observer);
			}

			return new DisposableAction(() =>
			{
				lock (this)
				{
					_observers.Remove(observer);
				}
			});
		}

		public void OnNext(T value)
		{
			// Copying first lets an observer remove itself during OnNext without changing the list
			// being enumerated.
			IObserver<T>[] observersCopy;
			lock (this)
			{
				observersCopy = _observers.ToArray();
			}

			foreach (var observer in observersCopy)
			{
				observer.OnNext(value);
			}
		}


		public void OnError(Exception error)
		{
			var observersCopy = _observers.ToArray();

			foreach (var observer in observersCopy)
			{
				observer.OnError(error);
			}
		}

		public void OnCompleted()
		{

			var observersCopy = _observers.ToArray();

			foreach (var observer in observersCopy)
			{
				observer.OnCompleted();
			}
		}

		/// <summary>
		/// After Dispose the list is empty, so later notifications reach nobody and Subscribe
		/// throws ObjectDisposedException.
		/// </summary>
		public void Dispose()
		{

			_isDisposed = true;
			lock (this)
			{
				_observers.Clear();
			}
		}
	}
}
