/*
 * Collects scheduled actions into a shared immutable queue and runs the whole queue in one Runner
 * pass on the target scheduler, so actions scheduled before that pass share a single target work
 * item. Only a Schedule call that finds the queue empty schedules Runner. Runner swaps in an empty
 * queue before it runs anything, so later calls start a new batch. The timed overloads wait on the
 * target and then join a batch.
 */
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Concurrency
{
	public class BatchScheduler : IScheduler
	{
		private readonly IScheduler _target;
		private ImmutableList<Action> _queue = ImmutableList<Action>.Empty;

		public BatchScheduler(IScheduler target)
		{
			_target = target;
		}

		public DateTimeOffset Now
		{
			get { return _target.Now; }
		}

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			var sad = new SingleAssignmentDisposable();

			var wrapAction = new Action(() =>
			{
				// Skips an action whose returned disposable was disposed before the batch reached
				// it.
				if (!sad.IsDisposed)
				{
					try
					{
						sad.Disposable = action(this, state);
					}
					catch (Exception ex)
					{
						// Logging instead of rethrowing lets the rest of the batch run after an
						// action fails.
						this.Log().Error("BatchSheduler failed execution", ex);
					}
				}
			});

			var previous = Funcs.TransactionalUpdate(ref _queue, q => Tuple.Create(q.Add(wrapAction), q));
			if (previous.Data.Length == 0)
			{
				_target.Schedule(Runner);
			}

			return sad;
		}

		private void Runner()
		{
			var queue = Funcs.TransactionalUpdate(ref _queue, q => Tuple.Create(ImmutableList<Action>.Empty, q)).Data;

			foreach (var action in queue)
			{
				action();
			}
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			if (dueTime - Now <= TimeSpan.Zero)
			{
				return Schedule(state, action);
			}
			else
			{
				return _target.Schedule((object)null, dueTime, (s, sched) => Schedule(state, action));
			}
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			if (dueTime <= TimeSpan.Zero)
			{
				return Schedule(state, action);
			}
			else
			{
				return _target.Schedule((object)null, dueTime, (s, sched) => Schedule(state, action));
			}
		}
	}
}
