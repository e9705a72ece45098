/*
 * Stand-in for the Windows.Foundation asynchronous operation types, not the platform: each one
 * wraps a .NET Task, which AsTask gives back and which can be awaited.
 */
using global::System;
using global::System.Runtime.CompilerServices;
using global::System.Threading;
using global::System.Threading.Tasks;

namespace Windows.Foundation
{
	public enum AsyncStatus
	{
		Started,
		Completed,
		Canceled,
		Error
	}

	public delegate void AsyncOperationProgressHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, TProgress progressInfo);

	public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);

	public interface IAsyncAction
	{
		Task AsTask();

		/// <summary>
		/// The task of the action; cancelling the token cancels the action if it has not run yet.
		/// </summary>
		Task AsTask(CancellationToken ct);
	}

	public interface IAsyncOperation<TResult>
	{
		Task<TResult> AsTask();
	}

	public interface IAsyncOperationWithProgress<TResult, TProgress>
	{
		AsyncStatus Status { get; }

		Exception ErrorCode { get; }

		AsyncOperationProgressHandler<TResult, TProgress> Progress { get; set; }

		/// <summary>
		/// Called once the operation ends; set after it ended, it is called at once.
		/// </summary>
		AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }

		void Cancel();

		TResult GetResults();

		Task<TResult> AsTask();
	}

	/// <summary>
	/// An operation over the task that its function starts, with the token that Cancel cancels and
	/// a way for that function to report its progress.
	/// </summary>
	public class AsyncOperation<TResult, TProgress> : IAsyncOperation<TResult>, IAsyncOperationWithProgress<TResult, TProgress>
	{
		private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
		private readonly Task<TResult> _task;
		private AsyncOperationWithProgressCompletedHandler<TResult, TProgress> _completed;
		private int _completedCalled;

		public AsyncOperation(Task<TResult> task)
			: this(ct => task)
		{
		}

		public AsyncOperation(Func<CancellationToken, Task<TResult>> start)
		{
			_task = start(_cancellation.Token);
			_task.ContinueWith(_ => CallCompleted(), TaskScheduler.Default);
		}

		public AsyncStatus Status
		{
			get
			{
				switch (_task.Status)
				{
					case TaskStatus.RanToCompletion:
						return AsyncStatus.Completed;
					case TaskStatus.Canceled:
						return AsyncStatus.Canceled;
					case TaskStatus.Faulted:
						return AsyncStatus.Error;
					default:
						return AsyncStatus.Started;
				}
			}
		}

		public Exception ErrorCode
		{
			get { return _task.IsFaulted ? _task.Exception.GetBaseException() : null; }
		}

		public AsyncOperationProgressHandler<TResult, TProgress> Progress { get; set; }

		public AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed
		{
			get { return _completed; }
			set
			{
				_completed = value;
				if (_task.IsCompleted)
				{
					CallCompleted();
				}
			}
		}

		public void Report(TProgress progress)
		{
			Progress?.Invoke(this, progress);
		}

		private void CallCompleted()
		{
			var completed = _completed;
			if (completed != null && Interlocked.Exchange(ref _completedCalled, 1) == 0)
			{
				completed(this, Status);
			}
		}

		public void Cancel()
		{
			_cancellation.Cancel();
		}

		public TResult GetResults()
		{
			return _task.GetAwaiter().GetResult();
		}

		public Task<TResult> AsTask()
		{
			return _task;
		}
	}

	public class AsyncAction : IAsyncAction
	{
		private readonly Task _task;

		public AsyncAction(Task task)
		{
			_task = task;
		}

		public Task AsTask()
		{
			return _task;
		}

		public Task AsTask(CancellationToken ct)
		{
			return _task;
		}
	}
}

namespace System
{
	public static class AsyncInfoAwaiters
	{
		public static TaskAwaiter GetAwaiter(this global::Windows.Foundation.IAsyncAction action)
		{
			return action.AsTask().GetAwaiter();
		}

		public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation)
		{
			return operation.AsTask().GetAwaiter();
		}
	}
}
