using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.System.Threading;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Runs the loop on _degreeOfParallelism tasks, each with its own semaphore, and uses
	/// ThreadPoolTimer for delayed jobs.
	/// </summary>
	public sealed class TaskPriorityEventLoopSchedulerBeta : PriorityEventLoopSchedulerBeta
	{
		#region Runner
		private Task[] _runners;
		private SemaphoreSlim[] _semaphores;
		#endregion

		private List<ThreadPoolTimer> _timers = new List<ThreadPoolTimer>();

		public TaskPriorityEventLoopSchedulerBeta(
            Action<Exception> onError, 
            Func<Action, Task> taskFactory = null, 
            string name = null, ushort degreeOfParallelism = 1, bool autoStart = true)
			: base(name ?? "WinRT-TaskPriorityEventLoopSchedulerBeta")
		{
			_taskFactory = taskFactory ?? DefaultThreadFactory;
			_onError = onError;
            _degreeOfParallelism = degreeOfParallelism;
			_autoStart = autoStart;
		}

		/// <summary>
		/// The default thread factory 
		/// </summary>
		/// <remarks>
		/// IMPORTANT !
		/// The threads created by this factory needs to be backgrounds, otherwise some devices never end up 
		/// leaving the UI thread because it is waiting for other greground threads to be stopped.
		/// </remarks>
		/// <param name="action"></param>
		/// <returns></returns>
		private static Task DefaultThreadFactory(Action action)
		{
			return new Task(action, TaskCreationOptions.LongRunning);
		}

		public override ushort NumberOfThreads { get { return _degreeOfParallelism; } }

		readonly Action<Exception> _onError;
		private Func<Action, Task> _taskFactory;
        private ushort _degreeOfParallelism;
		private bool _autoStart;

		protected override void CleanupThread() {}

		/// <summary>
		/// The runners are created lazily on the first Schedule call. The null check is not locked,
		/// so concurrent first calls can each build runners.
		/// </summary>
		protected override void EnsureThread()
		{
			if (_runners != null)
			{
				return;
			}
			_semaphores = Enumerable.Range(0, _degreeOfParallelism).Select(_ => new SemaphoreSlim(0)).ToArray();
			_runners =
				Enumerable.Range(0, _degreeOfParallelism)
					.Select(index =>
						{
							var task = _taskFactory(() => Run(_semaphores[index]));
							if (_autoStart)
							{
								task.Start();
							}
							return task;
						}).ToArray();
		}

		/// <summary>
		/// When autoStart is false, this starts the runners, creating them first if no Schedule call
		/// has done so yet.
		/// </summary>
		public Task[] Start()
		{
			EnsureThread();
			if (!_autoStart)
			{
				foreach (var runner in _runners)
				{
					runner.Start();
				}
			}
			return _runners;
		}

		protected override void WakeUp()
		{
			if (_semaphores == null)
			{
				return;
			}
			foreach (var s in _semaphores)
			{
				s.Release(1);
			}
		}

		protected override IDisposable BuildTimer(TimeSpan dueTime, Action action)
		{
			ThreadPoolTimer timer = null;
			// The outer empty catch keeps exceptions from HandleError or list removal out of the
			// thread-pool timer callback.
			TimerElapsedHandler timerHandler = _ => { try { try { try { action(); } catch (Exception e) { HandleError(e); } } finally { lock(_timers) _timers.Remove(timer); } } catch { } };

            timer = Windows.System.Threading.ThreadPoolTimer.CreateTimer(timerHandler, dueTime);

			// Keeps a reference to every pending timer until it fires or is cancelled.
			lock(_timers) _timers.Add(timer);

			return Actions.ToDisposable(() =>
				{
					try
					{
						timer.Cancel(); 
						
                        lock (_timers) 
                            _timers.Remove(timer);
					}
					catch (Exception e)
					{
						HandleError(e);
					}
				});
		}

		private void HandleError(Exception e)
		{
			if (_onError != null)
			{
				_onError(e);
			}
		}
	}
}
