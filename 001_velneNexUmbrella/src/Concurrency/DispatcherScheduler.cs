/*
 * Runs Rx scheduled work on a CoreDispatcher's thread. The immediate overload queues the action
 * with RunAsync and returns a SingleAssignmentDisposable that later holds what the action
 * returned. The relative overload queues a callback through that same path, and that callback
 * either reschedules immediately or starts a DispatcherTimer, so the timer is created on the
 * dispatcher thread. The absolute overload converts its due time to a span from Now and calls the
 * relative one.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Concurrency
{
    /// <summary>
    /// Use this if you need to run on the UI-Thread
    /// </summary>
    [Obsolete("Use System.Reactive.Concurrency.CoreDispatcherScheduler")]
    public class DispatcherScheduler : IScheduler
    {
        private static DispatcherScheduler _instance;
        private CoreDispatcher dispatcher;

        [Obsolete("Do not use, this might be on the wrong dispatcher. Prefer use something like new CoreDispatcherScheduler(DependencyObject.Dispatcher).AsSafe()")]
        public static DispatcherScheduler Instance
        {
            // Created on first access from the current window's dispatcher and reused after that.
            get { return _instance ?? (_instance = new DispatcherScheduler(Window.Current.Dispatcher)); }
        }

        public DateTimeOffset Now { get { return Scheduler.Now; } }
        public CoreDispatcher CoreDispatcher { get { return dispatcher; } }

        public DispatcherScheduler(CoreDispatcher dispatcher)
        {
            if (dispatcher == null) { throw new ArgumentNullException("dispatcher"); }

            this.dispatcher = dispatcher;
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // If this is disposed before the dispatcher reaches the callback, the action is
            // skipped.
            var d = new SingleAssignmentDisposable();

            {  
                var d1 = d;
                this.dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        if (d1.IsDisposed)
                        {
                            return;
                        }

                        // Before the action runs, the dispatcher thread's synchronization context
                        // becomes one bound to this scheduler.
                        var syncContext = new Observables.SchedulerSynchronizationContext(this);
                        SynchronizationContext.SetSynchronizationContext(syncContext);
                        d1.Disposable = action(this, state);
                    }
                );
            }

            return d;
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            // All of the timer setup runs inside a dispatched callback, so the null check on
            // action happens then and not at call time.
            return Schedule(state, (_, __) =>
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }

                // Negative spans become zero, and a zero span goes back through the immediate path
                // instead of starting a timer.
                var dt1 = Scheduler.Normalize(dueTime);
                if (dt1.Ticks == 0)
                {
                    return Schedule(state, action);
                }

                var d = new MultipleAssignmentDisposable();

                var timer = new global::Windows.UI.Xaml.DispatcherTimer();

                timer.Tick += (param0, param1) =>
                {
                    //Stop and Dispose are not concurrent! http://msdn.microsoft.com/en-gb/library/windows/apps/windows.ui.xaml.dispatchertimer.stop.aspx
                    timer?.Stop();
                    timer = null;

                    // After the tick, disposing reaches the action's result instead of the timer
                    // stop below.
                    d.Disposable = action(this, state);
                };

                timer.Interval = dt1;
                timer.Start();

                // Disposing before the tick queues the stop on the dispatcher instead of running
                // it on the disposing thread.
                d.Disposable = Disposable.Create(() =>
                        dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            //Stop and Dispose are not concurrent! http://msdn.microsoft.com/en-gb/library/windows/apps/windows.ui.xaml.dispatchertimer.stop.aspx
                            timer?.Stop();
                            timer = null;
                        })
                );

                return d;
            });


        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime,
            Func<IScheduler, TState, IDisposable> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // For example, a due time five seconds after Now becomes a five-second interval.
            return Schedule(state, dueTime - Now, action);
        }
    }
}
