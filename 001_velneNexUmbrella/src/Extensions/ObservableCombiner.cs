using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Extensions
{
	/// <summary>
	/// An observable of the current values of a changing set of sources: it yields the last value of each
	/// added source that has produced one (in the order the sources were added), each time a source yields
	/// or is added or removed. It yields an empty collection while it has no value.
	/// </summary>
	/// <typeparam name="T">Type of the values of the sources.</typeparam>
	public sealed class ObservableCombiner<T> : IObservable<ICollection<T>>, IDisposable
	{
		private readonly object _gate = new object();
		private readonly List<Source> _sources = new List<Source>();
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		private readonly ISubject<ICollection<T>> _values;

		private ObservableCombiner(ISubject<ICollection<T>> values)
		{
			_values = values;
			_values.OnNext(new T[0]);
		}

		/// <summary>
		/// Creates a combiner which replays its current values to each new observer, and notifies its observers on the given scheduler.
		/// </summary>
		public static ObservableCombiner<T> CreateWithReplay(IScheduler scheduler)
			=> new ObservableCombiner<T>(new ReplaySubject<ICollection<T>>(1, scheduler));

		/// <summary>
		/// Adds a source; its values are part of the combined values until the returned disposable is disposed.
		/// </summary>
		public IDisposable Add(IObservable<T> source)
		{
			var item = new Source();
			lock (_gate)
			{
				_sources.Add(item);
			}

			var subscription = new SingleAssignmentDisposable();
			var removal = Disposable.Create(() =>
			{
				subscription.Dispose();
				lock (_gate)
				{
					_subscriptions.Remove(subscription);
					if (_sources.Remove(item) && item.HasValue)
					{
						Publish();
					}
				}
			});

			_subscriptions.Add(subscription);
			subscription.Disposable = source.Subscribe(
				value =>
				{
					lock (_gate)
					{
						if (_sources.Contains(item))
						{
							item.Value = value;
							item.HasValue = true;
							Publish();
						}
					}
				},
				error => this.Log().Error("A source of the combiner failed, its last value is kept.", error)
			);

			return removal;
		}

		public IDisposable Subscribe(IObserver<ICollection<T>> observer)
			=> _values.Subscribe(observer);

		private void Publish()
			=> _values.OnNext(_sources.Where(source => source.HasValue).Select(source => source.Value).ToArray());

		public void Dispose()
		{
			_subscriptions.Dispose();
			lock (_gate)
			{
				_sources.Clear();
			}
			_values.OnCompleted();
		}

		private class Source
		{
			public bool HasValue { get; set; }

			public T Value { get; set; }
		}
	}
}
