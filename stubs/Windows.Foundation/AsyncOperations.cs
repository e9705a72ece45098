/*
 * Stand-in for the Windows.Foundation asynchronous operation types, not the platform: each one
 * wraps a .NET Task, which AsTask gives back.
 */
using global::System.Threading;
using global::System.Threading.Tasks;

namespace Windows.Foundation
{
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
		Task<TResult> AsTask();
	}

	public class TaskAsyncOperation<TResult, TProgress> : IAsyncOperation<TResult>, IAsyncOperationWithProgress<TResult, TProgress>
	{
		private readonly Task<TResult> _task;

		public TaskAsyncOperation(Task<TResult> task)
		{
			_task = task;
		}

		public Task<TResult> AsTask()
		{
			return _task;
		}
	}
}
