/*
 * Wraps a named scheduler so each action scheduled through it is timed and reported. Each
 * InternalSchedule overload captures the caller's SchedulerContext and creates a
 * ProfilingScheduledItem with the expected start time. It then hands the inner scheduler a
 * wrapping action. When that action runs, InnerExecute sets up a new SchedulerContext, reports the
 * start, and reports either a normal end or the exception. The returned disposable also calls
 * ReportCanceled on the item when it is disposed.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
	public class ProfilingScheduler : INamedScheduler, IScheduler
	{
		private readonly INamedScheduler _inner;
		private readonly IProfilingReporter _reporter;
		private readonly string _name;

		/// <summary>
		/// Read only by the Profile extension when it wraps a scheduler, so changing it later
		/// leaves existing wrappers in place.
		/// </summary>
		public static bool IsProfilingActive { get; set; }
		/// <summary>
		/// When true, each schedule call creates a marker object that is passed into the new
		/// SchedulerContext; otherwise null is passed.
		/// </summary>
		public static bool IsDebugProfilingActive { get; set; }

		public ProfilingScheduler(INamedScheduler inner, IProfilingReporter reporter, string name)
		{
			_inner = inner;
			_reporter = reporter;
			_name = name;
		}

		/// <summary>
		/// The action is later given topMostScheduler, not _inner, so nested scheduling goes back
		/// through the outermost wrapper.
		/// </summary>
		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
		{
			// This is captured on the scheduling thread so that the context built at run time can
			// refer back to where the work came from.
			var originContext = SchedulerContext.Current;

			var item = new ProfilingScheduledItem(_reporter, originContext, _inner, _inner.Now);
			object callstack = IsDebugProfilingActive ? new object() : null;
			var inner = _inner.InternalSchedule(topMostScheduler, state, (scheduler, s) => InnerExecute(originContext, item, topMostScheduler, s, action, callstack));

			// Disposing the result disposes the inner schedule and also calls ReportCanceled on
			// the item.
			return new CompositeDisposable(inner, new DisposableAction(item.ReportCanceled));
		}

		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			var originContext = SchedulerContext.Current;

			// A relative due time is made absolute from the current UTC time. Normalize turns
			// negative values into zero, so 2 s gives now plus 2 s and -1 s gives now.
			var item = new ProfilingScheduledItem(_reporter, originContext, _inner, DateTimeOffset.UtcNow + Scheduler.Normalize(dueTime));
			object callstack = IsDebugProfilingActive ? new object() : null;
			var inner = _inner.InternalSchedule(topMostScheduler, state, dueTime, (scheduler, s) => InnerExecute(originContext, item, topMostScheduler, s, action, callstack));

			return new CompositeDisposable(inner, new DisposableAction(item.ReportCanceled));
		}

		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			var originContext = SchedulerContext.Current;

			var item = new ProfilingScheduledItem(_reporter, originContext, _inner, dueTime);
			object callstack = IsDebugProfilingActive ? new object() : null;
			var inner = _inner.InternalSchedule(topMostScheduler, state, dueTime, (scheduler, s) => InnerExecute(originContext, item, topMostScheduler, s, action, callstack));

			return new CompositeDisposable(inner, new DisposableAction(item.ReportCanceled));
		}

		private IDisposable InnerExecute<TState>(SchedulerContext origin, ProfilingScheduledItem item, INamedScheduler scheduler, TState state, Func<IScheduler, TState, IDisposable> action, object callstack)
		{
			// The context is disposed when the action returns or throws.
			using(new SchedulerContext(origin, scheduler, callstack, GetCaller(state)))
			{
				item.ReportBegin();
				try
				{
					var result = action(scheduler, state);
					item.ReportEndNormally();

					return result;
				}
				catch(Exception ex)
				{
					item.ReportEndWithException(ex);
					// Rethrowing keeps the original stack, and the inner scheduler still sees the
					// failure.
					throw;
				}
			}
		}

		/// <summary>
		/// Returns "Target.Method" when the state is a delegate. A null Target leaves just a
		/// leading dot, and any other state gives an empty string.
		/// </summary>
		private string GetCaller(object state)
		{
			if(state != null && state is Delegate)
			{
				dynamic del = state as Delegate;
				return string.Format("{0}.{1}", del.Target, del.Method);
			}

			return "";
		}

		/// <summary>
		/// Passing this as topmost means actions scheduled directly here receive this profiling
		/// scheduler.
		/// </summary>
		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			return InternalSchedule(this, state, action);
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return InternalSchedule(this, state, dueTime, action);
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return InternalSchedule(this, state, dueTime, action);
		}

		DateTimeOffset IScheduler.Now
		{
			// Now and Parent come from the wrapped scheduler; only Name is this wrapper's own.
			get { return _inner.Now; }
		}

		INamedScheduler INamedScheduler.Parent
		{
			get { return _inner.Parent; }
		}

		string INamedScheduler.Name
		{
			get { return _name; }
		}

		public override string ToString()
		{
			return this.GetFullName();
		}
	}
}
