/*
 * Wraps a gate's status-change event as a stream of statuses, with status tests and a one-shot
 * callback for when the gate opens.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using velneNex.Umbrella.Extensions;

	public static class InitializationGateExtensions
	{
		public static IObservable<GateStatus> ToObservable(this IInitializationGate gate)
		{
			if (gate == null) throw new ArgumentNullException(nameof(gate));

			// The starting status is read when this method is called, not on subscribe; repeats
			// are dropped, and the stream completes without emitting Destroyed once it appears.
			return Observable
				.FromEventPattern(h => gate.GateStatusChanged += h, h => gate.GateStatusChanged -= h, Scheduler.Immediate)
				.Select(evt => ((IInitializationGate)evt.Sender).Status)
				.StartWith(gate.Status)
				.TakeWhile(s => s != GateStatus.Destroyed)
				.DistinctUntilChanged();
		}

		public static bool IsClosed(this IInitializationGate gate) => gate.Status == GateStatus.Closed;
		public static bool IsDestroyed(this IInitializationGate gate) => gate.Status == GateStatus.Destroyed;

		/// <summary>
		/// Runs action at most once, on the first Opened status, which may be the current one;
		/// disposing the result cancels the wait.
		/// </summary>
		public static IDisposable OnOpened(this IInitializationGate gate, Action action) => gate
			.ToObservable()
			.Where(s => s == GateStatus.Opened)
			.Take(1)
			.Subscribe(_ => action(), ex => gate.Log().Error("OnOpened", ex))
			;
	}
}
