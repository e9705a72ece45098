/*
 * Runs Rx scheduled work on thread-pool tasks. Each run installs a SchedulerSynchronizationContext
 * bound to this scheduler on the worker thread and calls the action. If the context then holds an
 * exception, that exception goes to the onError callback when one was given. Positive delays use a
 * one-shot Umbrella.Threading.Timer, while zero or negative delays and absolute times fall back to
 * the immediate path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella;
using velneNex.Umbrella.Observables;
using Umbrella.Threading;

namespace System.Reactive.Concurrency
{
    public class CustomTaskPoolScheduler : IScheduler
    {
        private readonly Action<Exception> _onError;

        public CustomTaskPoolScheduler(Action<Exception> onError)
        {
            _onError = onError;
        }

        #region Implementation of IScheduler

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;
            // The token is also passed to the Task, so disposing the returned handle before the
            // task starts keeps the action from running. Once the action is running, cancelling
            // does not interrupt it.
            var task = new Task(() =>
            {
                var syncContext = new SchedulerSynchronizationContext(this);
                SynchronizationContext.SetSynchronizationContext(syncContext);

                action(this, state);

                if (syncContext.Exception != null)
                {
                    if (_onError != null) { _onError(syncContext.Exception); }
                }
            }, ct);
            var disposer = Actions.ToDisposable(() => tokenSource.Cancel());
            task.Start();
            return disposer;
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime,
            Func<IScheduler, TState, IDisposable> action)
        {
            // For example, a due time two seconds in the past gives a negative span, which runs
            // immediately through the relative overload.
            return Schedule(state, dueTime - DateTimeOffset.Now, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime,
            Func<IScheduler, TState, IDisposable> action)
        {
            if (dueTime.TotalSeconds > 0d)
            {
                Action<object> timerAction = (_) =>
                {
                    var syncContext = new SchedulerSynchronizationContext(this);
                    SynchronizationContext.SetSynchronizationContext(syncContext);

                    action(this, state);

                    if (syncContext.Exception != null)
                    {
                        if (_onError != null) { _onError(syncContext.Exception); }
                    }
                };

                // A period of -1 ms makes the timer fire only once; disposing the returned handle
                // disposes the timer.
                var timer = new Umbrella.Threading.Timer(timerAction, null, dueTime, TimeSpan.FromMilliseconds(-1));
                return Actions.ToDisposable(() =>
                {
                    timer.Dispose();
                });
            }

            return Schedule(state, action);
        }

        public DateTimeOffset Now
        {
            get { return DateTimeOffset.Now; }
        }

        #endregion
    }
}
