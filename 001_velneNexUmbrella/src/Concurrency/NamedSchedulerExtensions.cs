/*
 * Gives Rx schedulers a name and a parent, so they form a chain that can be printed as a dotted
 * path. Named wraps a plain IScheduler as a root with no parent, or stacks a named layer over an
 * existing INamedScheduler. AsSafe stacks a layer that also keeps an error callback and disposes
 * what lies beneath it. A public Schedule call on any layer passes that layer as the top-most
 * scheduler to its parent's InternalSchedule. Each layer forwards InternalSchedule unchanged down
 * the Parent chain until the root adapter queues the work on the real scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Concurrency
{
	public static class NamedSchedulerExtensions
	{
		/// <summary>
		/// Walks the chain from this scheduler up to the root, reverses it so the root comes first,
		/// and joins the names with dots. A root named "ui" under a layer named "io" gives "ui.io".
		/// A dot is only written once some text exists, so a root with a null name adds no leading
		/// dot.
		/// </summary>
		public static string GetFullName(this INamedScheduler scheduler)
		{
			if (scheduler == null)
			{
				throw new ArgumentNullException("scheduler");
			}
			var builder = new StringBuilder();
			foreach (var item in scheduler.GetSchedulersStack().Reverse())
			{
				if (builder.Length > 0)
				{
					builder.Append('.');
				}
				builder.Append(item.Name);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Yields this scheduler first, then each Parent in turn, and stops at the first null
		/// Parent. Because the method is an iterator, the null check runs only when enumeration
		/// starts, not at the call.
		/// </summary>
		public static IEnumerable<INamedScheduler> GetSchedulersStack(this INamedScheduler scheduler)
		{
			if (scheduler == null)
			{
				throw new ArgumentNullException("scheduler");
			}
			var item = scheduler;
			while (item != null)
			{
				yield return item;
				item = item.Parent;
			}
		}

		/// <summary>
		/// When the scheduler already implements INamedScheduler, it is returned as is and name is
		/// ignored, so an existing chain is never wrapped again here. Otherwise it is wrapped as a
		/// root with no parent.
		/// </summary>
		public static INamedScheduler Named(this IScheduler scheduler, string name)
		{
			if (scheduler as INamedScheduler != null)
			{
				return scheduler as INamedScheduler;
			}
			return new NamedGenericSchedulerAdapter(scheduler, name);
		}

		/// <summary>
		/// Always adds a new layer called name whose Parent is scheduler, even if scheduler already
		/// has a name.
		/// </summary>
		public static INamedScheduler Named(this INamedScheduler scheduler, string name)
		{
			return new NamedSchedulerAdapter(scheduler, name);
		}

		/// <summary>
		/// Root of a chain: it holds the real scheduler and is where work is actually queued.
		/// </summary>
		private class NamedGenericSchedulerAdapter : INamedScheduler
		{
			private readonly IScheduler _inner;
			private readonly string _name;

			public NamedGenericSchedulerAdapter(IScheduler inner, string name)
			{
				_inner = inner;
				_name = name;
			}

			DateTimeOffset IScheduler.Now
			{
				get
				{
					return _inner.Now;
				}
			}

			IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.Schedule(state, action);
			}

			IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.Schedule(state, dueTime, action);
			}

			IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.Schedule(state, dueTime, action);
			}


			INamedScheduler INamedScheduler.Parent
			{
				get
				{
					return null;
				}
			}

			string INamedScheduler.Name
			{
				get
				{
					return _name;
				}
			}

			/// <summary>
			/// As the root, it drops topMostScheduler and schedules straight on the inner
			/// scheduler.
			/// </summary>
			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.Schedule(state, action);
			}
			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.Schedule(state, dueTime, action);
			}

			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.Schedule(state, dueTime, action);
			}

			public override string ToString()
			{
				return this.GetFullName();
			}
		}


		/// <summary>
		/// Named layer over another named scheduler that adds only its name and forwards all work
		/// down the chain.
		/// </summary>
		private class NamedSchedulerAdapter : INamedScheduler
		{
			private readonly INamedScheduler _inner;
			private readonly string _name;

			internal NamedSchedulerAdapter(INamedScheduler inner, string name)
			{
				_inner = inner;
				_name = name;
			}

			DateTimeOffset IScheduler.Now
			{
				get
				{
					return _inner.Now;
				}
			}

			/// <summary>
			/// Entered from outside, so it passes itself as the top-most scheduler for the layers
			/// below.
			/// </summary>
			IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.InternalSchedule(this, state, action);
			}

			IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.InternalSchedule(this, state, dueTime, action);
			}

			IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.InternalSchedule(this, state, dueTime, action);
			}


			public INamedScheduler Parent
			{
				get
				{
					return _inner;
				}
			}

			public string Name
			{
				get
				{
					return _name;
				}
			}

			/// <summary>
			/// Entered from a layer above, so it hands that layer's top-most value down unchanged.
			/// </summary>
			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.InternalSchedule(topMostScheduler, state, action);
			}
			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.InternalSchedule(topMostScheduler, state, dueTime, action);
			}

			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _inner.InternalSchedule(topMostScheduler, state, dueTime, action);
			}

			public override string ToString()
			{
				return this.GetFullName();
			}
		}




		/// <summary>
		/// Named layer that stores an error callback and, unlike the plain layer, disposes its
		/// parent when it is disposed.
		/// </summary>
		private class SafeScheduler : IDisposableNamedScheduler
		{
			private readonly INamedScheduler _source;
			private readonly Action<Exception> _onError;
			private readonly string _name;

			internal SafeScheduler(INamedScheduler source, Action<Exception> onError, string name)
			{
				_source = source;
				_onError = onError;
				_name = name;
			}

			/// <summary>
			/// Builds an action that calls the given one with this scheduler in place of the
			/// scheduler it receives. Any exception is handed to _onError via Maybe, and null is
			/// returned instead of a disposable.
			/// </summary>
			private Func<IScheduler, TState, IDisposable> Wrap<TState>(Func<IScheduler, TState, IDisposable> action)
			{
				Func<IScheduler, TState, IDisposable> wrappeedAction =
					(scheduler, state) =>
					{
						try
						{
							return action(this, state);
						}
						catch (Exception e)
						{
							_onError.Maybe(a => a(e));
							return null;
						}
					};
				return wrappeedAction;
			}

			DateTimeOffset IScheduler.Now
			{
				get
				{
					return _source.Now;
				}
			}

			IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _source.InternalSchedule(this, state, Wrap(action));
			}

			IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _source.InternalSchedule(this, state, dueTime, Wrap(action));
			}

			IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _source.InternalSchedule(this, state, dueTime, Wrap(action));
			}


			public INamedScheduler Parent
			{
				get
				{
					return _source;
				}
			}

			public string Name
			{
				get
				{
					return _name;
				}
			}

			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _source.InternalSchedule(topMostScheduler, state, action);
			}
			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _source.InternalSchedule(topMostScheduler, state, dueTime, action);
			}

			IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _source.InternalSchedule(topMostScheduler, state, dueTime, action);
			}


			/// <summary>
			/// The as cast yields null when the parent is not IDisposable, and that null is what
			/// SafeDispose then receives.
			/// </summary>
			void IDisposable.Dispose()
			{
				(_source as IDisposable).SafeDispose();
			}

			public override string ToString()
			{
				return this.GetFullName();
			}
		}



		/// <summary>
		/// Stacks a SafeScheduler over source. A null name becomes "AsSafe()", so a full name reads
		/// like "ui.AsSafe()".
		/// </summary>
		public static IDisposableNamedScheduler AsSafe(this INamedScheduler source, Action<Exception> onError, string name = null)
		{
			return new SafeScheduler(source, onError, name ?? "AsSafe()");
		}
	}
}
