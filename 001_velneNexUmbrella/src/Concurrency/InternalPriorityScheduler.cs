/*
 * Hands out one scheduler per SchedulingPriority. Each is created on first request from a root
 * event-loop scheduler, at the priority value shifted by a base priority, then optionally passed
 * through a decorator and cached. The IScheduler and IScheduler2 members all forward to the
 * scheduler returned by Normal().
 */
using velneNex.Umbrella.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	internal class InternalPriorityScheduler : IPriorityScheduler
	{
		private readonly IPriorityEventLoopScheduler _rootScheduler;
		private readonly byte _basePriority;
		private readonly Func<byte, IScheduler2, IScheduler2> _schedulerDecoratorFactory;
		/// <summary>
		/// Cache of created schedulers, keyed by requested priority and guarded by a lock on
		/// itself.
		/// </summary>
		private readonly Dictionary<SchedulingPriority, IScheduler2> _schedulers = new Dictionary<SchedulingPriority, IScheduler2>(5);

		public InternalPriorityScheduler(IPriorityEventLoopScheduler rootScheduler, byte basePriority, Func<byte, IScheduler2, IScheduler2> schedulerDecoratorFactory)
		{
			_rootScheduler = rootScheduler;
			_basePriority = basePriority;
			_schedulerDecoratorFactory = schedulerDecoratorFactory;
		}

		public IScheduler2 GetForPriority(SchedulingPriority priority)
		{
			// The lock makes concurrent first requests for one priority create and decorate a
			// single scheduler.
			lock (_schedulers)
			{
				if (_schedulers.ContainsKey(priority))
				{
					return _schedulers[priority];
				}

				// Both bytes are added as ints, so the sum cannot wrap; for example, base 10 and a
				// priority whose byte value is 2 give 12.
				var offset = (byte)priority + _basePriority;
				var scheduler = _rootScheduler.CreatePriorityScheduler(offset);

				if (_schedulerDecoratorFactory != null)
				{
					// The decorator receives the base priority, not the shifted value.
					scheduler = _schedulerDecoratorFactory(_basePriority, scheduler);
				}

				return _schedulers[priority] = scheduler;
			}
		}

		#region Implementation of IScheduler
		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			=> this.Normal().Schedule(state, action);
		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			=> this.Normal().Schedule(state, dueTime, action);
		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			=> this.Normal().Schedule(state, dueTime, action);
		public DateTimeOffset Now
			=> this.Normal().Now;
		#endregion

		#region Implementation on IScheduler2
		public IDisposable Schedule(Func<IScheduler, IDisposable> action)
			=> this.Normal().Schedule(action);

		public IDisposable Schedule(TimeSpan dueTime, Func<IScheduler, IDisposable> action)
			=> this.Normal().Schedule(dueTime, action);

		public IDisposable Schedule(DateTimeOffset dueTime, Func<IScheduler, IDisposable> action)
			=> this.Normal().Schedule(dueTime, action);
		#endregion
	}
}
