/*
 * Stand-in for Windows.UI.Core.CoreDispatcher, not the platform: one dedicated thread (the "UI
 * thread") runs the queued work, the highest priority first and idle work only when nothing else
 * waits.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Threading;
using global::System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.Core
{
	public enum CoreDispatcherPriority
	{
		Idle = -2,
		Low = -1,
		Normal = 0,
		High = 1
	}

	public delegate void DispatchedHandler();

	public delegate void IdleDispatchedHandler(IdleDispatchedHandlerArgs e);

	public class IdleDispatchedHandlerArgs
	{
		internal IdleDispatchedHandlerArgs(bool isDispatcherIdle)
		{
			IsDispatcherIdle = isDispatcherIdle;
		}

		public bool IsDispatcherIdle { get; private set; }
	}

	public class CoreDispatcher
	{
		private static readonly Lazy<CoreDispatcher> _main = new Lazy<CoreDispatcher>(() => new CoreDispatcher("UI thread"));

		private readonly object _gate = new object();
		private readonly Queue<Operation>[] _queues = { new Queue<Operation>(), new Queue<Operation>(), new Queue<Operation>(), new Queue<Operation>() };
		private readonly Thread _thread;

		/// <summary>
		/// Unlike the platform, which gives no public way to construct a dispatcher, each instance
		/// here starts its own background thread that loops over the queues without end.
		/// </summary>
		public CoreDispatcher(string threadName)
		{
			_thread = new Thread(Loop) { IsBackground = true, Name = threadName };
			_thread.Start();
		}

		/// <summary>
		/// The dispatcher of the application's main window.
		/// </summary>
		public static CoreDispatcher Main
		{
			get { return _main.Value; }
		}

		public bool HasThreadAccess
		{
			get { return Thread.CurrentThread == _thread; }
		}

		public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
		{
			return Enqueue(priority, () => agileCallback());
		}

		public IAsyncAction RunIdleAsync(IdleDispatchedHandler agileCallback)
		{
			return Enqueue(CoreDispatcherPriority.Idle, () => agileCallback(new IdleDispatchedHandlerArgs(true)));
		}

		private IAsyncAction Enqueue(CoreDispatcherPriority priority, Action work)
		{
			var operation = new Operation(work);
			lock (_gate)
			{
				_queues[(int)priority + 2].Enqueue(operation);
				Monitor.Pulse(_gate);
			}
			return operation;
		}

		private void Loop()
		{
			while (true)
			{
				Operation operation = null;
				lock (_gate)
				{
					while (operation == null)
					{
						for (var i = _queues.Length - 1; i >= 0 && operation == null; i--)
						{
							if (_queues[i].Count > 0)
							{
								operation = _queues[i].Dequeue();
							}
						}
						if (operation == null)
						{
							Monitor.Wait(_gate);
						}
					}
				}
				operation.Run();
			}
		}

		private class Operation : IAsyncAction
		{
			private readonly Action _work;
			private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();
			private volatile bool _isCanceled;

			public Operation(Action work)
			{
				_work = work;
			}

			public void Run()
			{
				if (_isCanceled)
				{
					_completion.TrySetCanceled();
					return;
				}
				try
				{
					_work();
					_completion.TrySetResult(true);
				}
				catch (Exception e)
				{
					// The exception is kept in the returned task; on the platform, an exception
					// thrown by a dispatched handler does not reach the caller through the
					// returned action.
					_completion.TrySetException(e);
				}
			}

			public Task AsTask()
			{
				return _completion.Task;
			}

			public Task AsTask(CancellationToken ct)
			{
				ct.Register(() => _isCanceled = true);
				return _completion.Task;
			}
		}
	}
}
