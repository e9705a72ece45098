using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella
{
	/// <summary>
	/// A scheduler that also runs work that takes no state.
	/// </summary>
	public interface IScheduler2 : IScheduler
	{
		IDisposable Schedule(Func<IScheduler, IDisposable> action);

		IDisposable Schedule(TimeSpan dueTime, Func<IScheduler, IDisposable> action);

		IDisposable Schedule(DateTimeOffset dueTime, Func<IScheduler, IDisposable> action);
	}
}
