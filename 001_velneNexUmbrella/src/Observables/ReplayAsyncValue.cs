/*
 * Shares one connection to an inner async value among many subscribers and replays its latest
 * value. The inner value is given directly or built by a factory on first use, and it is
 * subscribed into a ReplaySubject only on the first Subscribe. Every subscriber, early or late,
 * attaches to that subject. Dispose ends the inner subscription and the subject.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Observables
{
	/// <summary>
	/// Exposes an async value that replays the last value to new subscribers.
	/// </summary>
	/// <typeparam name="T">Type of the values handled by the replay</typeparam>
	public class ReplayAsyncValue<T> : IAsyncValue<T>
		where T : class
	{
		private readonly Func<IAsyncValue<T>> _innerFactory;
		private readonly ReplaySubject<T> _subject;
		/// <summary>
		/// Set by the first constructor, or filled from _innerFactory on the first subscription
		/// when the second constructor was used.
		/// </summary>
		private IAsyncValue<T> _inner;
		/// <summary>
		/// Guarded by _gate; once true it stays true, so the inner value is connected at most once
		/// per instance, even after it completes.
		/// </summary>
		private bool _innerSubscribed;

		private IDisposable _innerSubscription;
		private readonly object _gate = new object();

		/// <summary>
		/// Creates a new replay async value that caches the values supplied by the inner <see cref="IAsyncValue{T}">asynchronous value</see>.
		/// </summary>
		/// <param name="replayScheduler"><see cref="IScheduler">Schdeduler</see> that manages the subscriptions to the replays.</param>
		/// <param name="inner">Asynchronous value that supplies the values to the replay.</param>
		public ReplayAsyncValue(IScheduler replayScheduler, IAsyncValue<T> inner)
		{
			if (inner == null)
			{
				throw new ArgumentNullException("inner");
			}

			_inner = inner;

			// A buffer of one keeps only the latest value, which is replayed on replayScheduler to
			// later subscribers, along with any completion or error.
			_subject = new ReplaySubject<T>(1, replayScheduler);
		}

		/// <summary>
		/// Creates a new replay async value that caches the values supplied by the inner <see cref="IAsyncValue{T}">asynchronous value</see>.
		/// </summary>
		/// <param name="replayScheduler"><see cref="IScheduler">Schdeduler</see> that manages the subscriptions to the replays.</param>
		/// <param name="innerFactory">Factory to create the asynchronous value that supplies the values to the replay.</param>
		public ReplayAsyncValue(IScheduler replayScheduler, Func<IAsyncValue<T>> innerFactory)
		{
			if (innerFactory == null)
			{
				throw new ArgumentNullException("innerFactory");
			}

			_innerFactory = innerFactory;

			_subject = new ReplaySubject<T>(1, replayScheduler);
		}

		/// <summary>
		/// Subscribes an observer to the replayed async value. The last value available will be returned first.
		/// </summary>
		/// <param name="observer">Observer to subscribe on the replayed async value.</param>
		/// <returns>
		/// A disposable that can be use to unsubscribe the replay.
		/// </returns>
		public IDisposable Subscribe(IObserver<T> observer)
		{
			bool innerSubscribed;
			// The flag is read and set together under the lock so two concurrent first calls
			// cannot both connect the inner value.
			lock (_gate)
			{
				innerSubscribed = _innerSubscribed;
				_innerSubscribed = true;
			}

			// The observer joins the subject before the inner value is connected, so values the
			// inner publishes synchronously while connecting still reach it.
			var returned = _subject.Subscribe(observer);

			if (!innerSubscribed)
			{
				_inner = _inner ?? _innerFactory();

				// Finally clears the field when the inner sequence ends or its subscription is
				// disposed.
				_innerSubscription = _inner
					.Finally(() => this._innerSubscription = null)
					.Subscribe(_subject);
			}

			return returned;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			lock (_gate)
			{
				// The inner subscription is disposed first so no more values arrive before the
				// subject itself is disposed.
				if (_innerSubscription != null)
				{
					_innerSubscription.Dispose();
					_innerSubscription = null;
				}
			}

			_subject.Dispose();
		}
	}
}
