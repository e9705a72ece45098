/*
 * What a profiled item runs in: its scheduler, the context it was scheduled from and its caller.
 * Creating one makes it Current on this thread until it is disposed.
 */
using System;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public class SchedulerContext : IDisposable
	{
		[ThreadStatic]
		private static SchedulerContext _current;

		private readonly SchedulerContext _previous;

		public SchedulerContext(SchedulerContext origin, INamedScheduler scheduler, object callstack, string caller)
		{
			Origin = origin;
			Scheduler = scheduler;
			Callstack = callstack;
			Caller = caller;

			_previous = _current;
			_current = this;
		}

		public static SchedulerContext Current
		{
			get { return _current; }
		}

		public SchedulerContext Origin { get; private set; }

		public INamedScheduler Scheduler { get; private set; }

		public object Callstack { get; private set; }

		public string Caller { get; private set; }

		public void Dispose()
		{
			_current = _previous;
		}

		public override string ToString()
		{
			var text = Scheduler.GetFullName() + " " + Caller;
			return Origin == null ? text : text + " <- " + Origin;
		}
	}
}
