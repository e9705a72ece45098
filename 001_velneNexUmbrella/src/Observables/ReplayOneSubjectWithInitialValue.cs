/*
 * Extends a replay-one subject so that subscribing schedules an asynchronous load of the initial
 * value on the given scheduler. The loaded value is pushed through OnNext and replayed to
 * observers.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Observables
{
	public class ReplayOneSubjectWithInitialValue<T> : ReplayOneSubject<T>
	{
		private Func<IDisposable> _initialSubscribe;

		public ReplayOneSubjectWithInitialValue(IScheduler scheduler, Func<CancellationToken, Task<T>> initialValue, ReplayOneSubjectMode mode = ReplayOneSubjectMode.Default)
			: base(scheduler, mode)
		{
			_initialSubscribe = Funcs.CreateMemoized(() => scheduler.Schedule(
				async ct =>
				{
					var value = await initialValue(ct);

					OnNext(value);
				}));
		}

		public override IDisposable Subscribe(IObserver<T> observer)
		{
			// The load is requested before the observer is attached. The load is shared by all
			// observers, so its disposable is not tied to any single subscription.
			_initialSubscribe();

			return base.Subscribe(observer);
		}
	}
}
