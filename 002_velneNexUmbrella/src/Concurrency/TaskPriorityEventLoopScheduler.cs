using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.System.Threading;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// A Scheduler implementation allowing you to schedule work to be executed on a specific priority.
	/// </summary>
	public sealed class TaskPriorityEventLoopScheduler : PriorityEventLoopScheduler
	{
		private Task[] _runners;
		private Func<Action, Task> _taskFactory;
		private readonly Action<Exception> _onError;
		private ushort _degreeOfParallelism;

		private List<ThreadPoolTimer> _timers = new List<ThreadPoolTimer>();

		/// <param name="onError">A method to invoke when internal errors occurs (cannot be null)</param>
		/// <param name="taskFactory">A method to build the Task for dedicated Threads (can be null to use the TPL default one).</param>
		/// <param name="name">The name of the scheduler (can be null).</param>
		/// <param name="degreeOfParallelism">The maximum number of parallel threads supported by TPL.</param>
		public TaskPriorityEventLoopScheduler(
			Action<Exception> onError,
			Func<Action, Task> taskFactory = null,
			string name = null,
			ushort degreeOfParallelism = 1)
			: base(name ?? "WinRT-TaskPriorityEventLoopScheduler")
		{
			_taskFactory = taskFactory ?? DefaultThreadFactory;
			_onError = onError;
			_degreeOfParallelism = degreeOfParallelism;
		}

		private static Task DefaultThreadFactory(Action action)
		{
			return new Task(action);
		}

		public override ushort NumberOfThreads
		{
			get
			{
				return _degreeOfParallelism;
			}
		}

		protected override void CleanupThread()
		{
			// Reached only if ExitIfEmpty is set. The throw then escapes Run while _gate is held,
			// and that lock is released as the exception unwinds.
			throw new NotSupportedException();
		}

		protected override void EnsureThread()
		{
			// Not synchronized itself. It relies on being called under the base class _gate lock
			// from Schedule.
			if (_runners != null)
			{
				return;
			}

			// All runners share one queue, so with more than one runner, items of different
			// priority can run concurrently and ordering holds only for dequeue, not for
			// completion.
			_runners = Enumerable
				.Range(0, _degreeOfParallelism)
				.Select(_ =>
				{
					var task = _taskFactory(Run);
					task.Start();
					return task;
				})
				.ToArray();
		}

		protected override IDisposable BuildTimer(TimeSpan dueTime, Action action)
		{
			ThreadPoolTimer timer = null;
			timer = ThreadPoolTimer.CreateTimer(
				_ =>
				{
					try
					{
						try
						{
							try
							{
								action();
							}
							catch (Exception e)
							{
								HandleError(e);
							}
						}
						finally
						{
							lock (_timers)
							{
								// The timer removes itself after firing, even when the action
								// throws. The list keeps pending timers referenced until then.
								_timers.Remove(timer);
							}
						}
					}
					catch
					{
						// Ignore here
					}
				},
				dueTime
			);

			lock (_timers)
			{
				_timers.Add(timer);
			}

			// Cancelling a timer that has already fired only removes it again. Removing from the
			// list is harmless if it is no longer present.
			return Actions.ToDisposable(() =>
			{
				try
				{
					timer.Cancel();
					lock (_timers)
					{
						_timers.Remove(timer);
					}
				}
				catch (Exception e)
				{
					HandleError(e);
				}
			});
		}

		private void HandleError(Exception e)
		{
			if(_onError != null)
			{
				_onError(e);
			}
		}
	}
}
