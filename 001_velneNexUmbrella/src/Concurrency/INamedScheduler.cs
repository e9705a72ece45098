using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// A scheduler with a name and a parent. Work scheduled on a layer goes down the Parent chain
	/// through InternalSchedule, carrying the layer it was scheduled on (the top-most scheduler).
	/// </summary>
	public interface INamedScheduler : IScheduler
	{
		INamedScheduler Parent { get; }

		string Name { get; }

		IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action);

		IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action);

		IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action);
	}
}
