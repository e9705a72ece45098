/*
 * Tracks a one-shot outcome that ends either completed with a value or stopped, and runs
 * registered async callbacks on that transition. Complete and Stop are serialized by an async lock
 * and move the state away from running with a compare-exchange. Each then awaits a snapshot of its
 * callbacks together, and only afterwards settles the task from GetResult, with a result or as
 * cancelled. If a callback throws, the state goes back to running and the exception propagates.
 * Callbacks registered after the matching transition are scheduled at once instead of stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Threading;

namespace velneNex.Umbrella.Presentation.Activities
{
	public class Completion : ICompletion
	{
		/// <summary>
		/// The state leaves NOT_COMPLETED once, through Stop or Complete, and returns to it only
		/// when their callbacks fail.
		/// </summary>
		private const int NOT_COMPLETED = 0;
		private const int COMPLETED = 200;
		private const int STOPPED = 300;

		private static class States
		{
			public static string ToString(int state)
			{
				switch(state)
				{
					case NOT_COMPLETED: return "Running";
					case STOPPED: return "Stopped";
					case COMPLETED: return "Completed";
					default: return "-- Unknown --";
				}
			}
		}

		private readonly IScheduler _callbackScheduler;
		private readonly Threading.AsyncLock _resultGate = new Threading.AsyncLock();
		private readonly TaskCompletionSource<object> _returnValue = new TaskCompletionSource<object>();
		private readonly List<ActionAsync<object>> _completeCallbacks = new List<ActionAsync<object>>();
		private readonly List<ActionAsync> _stopCallbacks = new List<ActionAsync>();
		private int _completionState = NOT_COMPLETED;

		public Completion(IScheduler callbackScheduler)
		{
			_callbackScheduler = callbackScheduler;
		}

		public bool IsFinished => _completionState != NOT_COMPLETED;

		/// <summary>
		/// The token is ignored; the task completes when Complete succeeds and is cancelled when
		/// Stop succeeds.
		/// </summary>
		public Task<object> GetResult(CancellationToken ct)
		{
			return _returnValue.Task;
		}

		public async Task Stop(CancellationToken ct, bool force = false)
		{
			using(await _resultGate.LockAsync(ct))
			{
				// Only the first transition wins; a Stop after a completion or after another stop
				// just logs and returns.
				var state = Interlocked.CompareExchange(ref _completionState, STOPPED, NOT_COMPLETED);
				if (state != NOT_COMPLETED)
				{
					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("Try to stop while already in state '{0}'", States.ToString(state));
					}

					return;
				}

				try
				{
					ActionAsync[] callbacks;
					lock (_stopCallbacks)
					{
						callbacks = _stopCallbacks.ToArray();
					}
					
					if (force)
					{
						// With force, each callback is wrapped so its exception is logged and
						// swallowed, and a failing callback cannot roll the stop back.
						callbacks = callbacks.Select(AsSafe).ToArray();
					}
				
					// Callbacks run concurrently; if any throws, the catch below restores running
					// and rethrows, and on a retry the callbacks that succeeded run again.
					await Task.WhenAll(callbacks.Select(callback => callback(ct)));

					if (!_returnValue.TrySetCanceled())
					{
						throw new InvalidOperationException("** FATAL ** Was already completed/stopped");
					}
				}
				catch (Exception)
				{
					// Since stop failed, we must try to revert to try to stop (or complete) again
					_completionState = state;

					throw;
				}
			}
		}

		public IDisposable RegisterStopCallback(ActionAsync callback)
		{
			lock (_stopCallbacks)
			{
				// After a stop the callback is run on the callback scheduler rather than stored,
				// and the returned disposable controls that scheduled work.
				if (_completionState == STOPPED)
				{
					return _callbackScheduler.ScheduleTask((ct, _) => callback(ct));
				}

				_stopCallbacks.Add(callback);
				return Disposable.Create(() =>
				{
					lock (_stopCallbacks)
					{
						_stopCallbacks.Remove(callback);
					}
				});
			}
		}

		public async Task Complete(CancellationToken ct, object returnValue = null)
		{
			using(await _resultGate.LockAsync(ct))
			{
				var state = Interlocked.CompareExchange(ref _completionState, COMPLETED, NOT_COMPLETED);
				if (state != NOT_COMPLETED)
				{
					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("Try to complete a while in state '{0}'", States.ToString(state));
					}

					return;
				}

				try
				{
					ActionAsync<object>[] callbacks;
					lock (_completeCallbacks)
					{
						callbacks = _completeCallbacks.ToArray();
					}
				
					// Complete has no forced mode, so one throwing callback leaves the result
					// unset and the state at running.
					await Task.WhenAll(callbacks.Select(callback => callback(ct, returnValue)));

					if (!_returnValue.TrySetResult(returnValue))
					{
						throw new InvalidOperationException("** FATAL ** Was already completed/stopped");
					}
				}
				catch (Exception)
				{
					// Since completed failed, we must try to revert to try to stop or complete again
					_completionState = state;

					throw;
				}
			}
		}

		public IDisposable RegisterCompleteCallback(ActionAsync<object> callback)
		{
			lock (_completeCallbacks)
			{
				if (_completionState == COMPLETED)
				{
					// The callback receives the stored result, read from the already completed
					// task.
					return _callbackScheduler.ScheduleTask(async (ct, _) => await callback(ct, await GetResult(ct)));
				}

				_completeCallbacks.Add(callback);
				return Disposable.Create(() =>
				{
					lock (_completeCallbacks)
					{
						_completeCallbacks.Remove(callback);
					}
				});
			}
		}

		/// <summary>
		/// Creates a callback that will never fail.
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		private ActionAsync AsSafe(ActionAsync callback)
		{
			return Actions.CreateAsync(async ct =>
				{
					try
					{
						await callback(ct);
					}
					catch (Exception e)
					{
						this.Log().Error("Callback invocation thrown an exception", e);
					}
				}
			);
		}
	}
}
