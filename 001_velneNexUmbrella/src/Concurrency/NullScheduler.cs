/*
 * Root named scheduler that carries only a name and has no parent. GetFullName works on chains
 * built over it with Named or AsSafe, but reading Now or scheduling at any layer above it ends
 * here in NotSupportedException.
 */
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	public sealed class NullScheduler : INamedScheduler
	{
		private readonly string _name;

		/// <summary>
		/// name may be null, in which case this root adds no text to a full name.
		/// </summary>
		public NullScheduler(string name = null)
		{
			_name = name;
		}

		DateTimeOffset IScheduler.Now
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			throw new NotSupportedException();
		}

		IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			throw new NotSupportedException();
		}

		IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			throw new NotSupportedException();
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

		IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
		{
			throw new NotSupportedException();
		}

		IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			throw new NotSupportedException();
		}

		IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			throw new NotSupportedException();
		}
	}
}
