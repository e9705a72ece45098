/*
 * Holds work scheduled before a gate completes and hands it to an inner scheduler afterwards. The
 * constructor subscribes to the gate: completion calls OpenGate, an error disposes the scheduler,
 * and values are ignored. While the gate is closed, each InternalSchedule overload queues the
 * state, the action and a relative due offset under a lock on this instance. OpenGate sets the
 * flag, stops listening to the gate, and reschedules every queued item against one reference time.
 * Once the gate is open, calls pass straight to the inner scheduler.
 */
#region Header

#endregion

namespace velneNex.Umbrella.Concurrency
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using velneNex.Umbrella.Extensions;

    /// <summary>
    /// Scheduler that execute tasks only when the gate is open
    /// </summary>
    /// <typeparam name="T">The type of the gate</typeparam>
    public class GatedScheduler<T> : IDisposableNamedScheduler
    {
        /// <summary>
        /// Filled while the gate is closed, drained by OpenGate and emptied by Dispose.
        /// </summary>
        private readonly Queue<GatedItem> _queue = new Queue<GatedItem>();
        private bool _opened = false;
        private readonly IScheduler _inner;
        private readonly string _name;
        private readonly IDisposable _gateSubscription;

        public GatedScheduler(IScheduler inner, IAsyncValue<T> gate, string name)
        {
            if(inner == null) { throw new ArgumentNullException("inner"); }
            if(gate == null) { throw new ArgumentNullException("gate"); }
            _inner = inner;
            _name = name;
            _gateSubscription = gate.Subscribe(_ => { }, ex => Dispose(), OpenGate);
        }
        
        public void OpenGate()
        {
            // Returns at once after the gate has opened, so a later call replays nothing.
            if(_opened) { return; }
            lock(this)
            {
                _opened = true;
                // The gate subscription is not needed after opening, so it is released under the
                // same lock that guards the flag; it is not assigned yet when the gate completes
                // during Subscribe.
                _gateSubscription.SafeDispose();
            }
            // One reference time is read for all items so their relative offsets are kept: items
            // queued with 2 s and 5 s delays run 2 s and 5 s after this moment, not after the time
            // they were first scheduled.
            var referenceDateTime = _inner.Now;
            foreach(var gatedItem in _queue)
            {
                gatedItem.InnerSchedule(referenceDateTime);
            }
            _queue.Clear();
        }

        /// <summary>
        /// The public Schedule calls pass this gated scheduler as the topmost one, so queued items
        /// carry it as TopMostScheduler.
        /// </summary>
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return this.InternalSchedule(this, state, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return this.InternalSchedule(this, state, dueTime, action);           
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return this.InternalSchedule(this, state, dueTime, action);        
        }

        public DateTimeOffset Now
        {
            get { return _inner.Now; }
        }

        #region IDisposable Members

        public virtual void Dispose()
        {
            _queue.Clear();
            lock(this)
            {
                if(_opened)
                {
                    _gateSubscription.Dispose();
                }
            }

            (_inner as IDisposable).SafeDispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region INamedScheduler Members

        /// <summary>
        /// Gets the parent scheduler.
        /// </summary>
        /// <value>The parent scheduler.</value>
        public INamedScheduler Parent { get { return _inner as INamedScheduler; } }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this._name ?? "Gated"; }
        }

        public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
        {
            lock (this)
            {
                // While the gate is closed, the item is queued and returned as the caller's
                // disposable; its offset stays zero, so at opening it is scheduled at the
                // reference time itself.
                if (!_opened)
                {
                    var gatedItem = new StateGatedItem<TState>
                                        {
                                            Scheduler = _inner,
                                            TopMostScheduler = topMostScheduler,
                                            State = state,
                                            Action = action
                                        };
                    _queue.Enqueue(gatedItem);
                    return gatedItem;
                }
            }
            // Once the gate is open, the call goes straight to the inner scheduler and the
            // topmost-scheduler argument is not passed on.
            return _inner.Schedule(state, action);
        }

        public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            lock (this)
            {
                if (!_opened)
                {
                    // Negative delays are clamped to zero only for queued items; the open path
                    // passes dueTime through unchanged.
                    if (dueTime < TimeSpan.Zero) { dueTime = TimeSpan.Zero; }
                    var gatedItem = new StateGatedItem<TState>
                                        {
                                            Scheduler = _inner,
                                            TopMostScheduler = topMostScheduler,
                                            State = state,
                                            Action = action,
                                            DueTimeOffset = dueTime
                                        };
                    _queue.Enqueue(gatedItem);
                    return gatedItem;
                }
            }
            return _inner.Schedule(state, dueTime, action);
        }

        public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            // The absolute time becomes an offset from now before the lock is taken: a due time 5
            // s after now gives 5 s, and if the gate opens a minute later the work is set for 5 s
            // after the opening. Times already past become a zero offset.
            var now = _inner.Now;
            var dueTimeOffset = dueTime - now;
            if (dueTimeOffset < TimeSpan.Zero) { dueTimeOffset = TimeSpan.Zero; }
            lock (this)
            {
                if (!_opened)
                {
                    var gatedItem = new StateGatedItem<TState>
                                        {
                                            Scheduler = _inner,
                                            TopMostScheduler = topMostScheduler,
                                            State = state,
                                            Action = action,
                                            DueTimeOffset = dueTimeOffset
                                        };
                    _queue.Enqueue(gatedItem);
                    return gatedItem;
                }
            }
            // When the gate is open, the original absolute due time goes to the inner scheduler
            // unchanged.
            return _inner.Schedule(state, dueTime, action);
        }

        #endregion

        /// <summary>
        /// A queued unit of work; disposing it disposes Inner, which stops InnerSchedule from
        /// handing it on when the gate opens and cancels what was handed on to the inner scheduler.
        /// </summary>
        private abstract class GatedItem : IDisposable
        {
            internal readonly SingleAssignmentDisposable Inner = new SingleAssignmentDisposable();
            internal bool IsDisposed { get { return Inner.IsDisposed; } }
            internal INamedScheduler TopMostScheduler;
            internal IScheduler Scheduler;
            internal TimeSpan DueTimeOffset;

            internal abstract void InnerSchedule(DateTimeOffset referenceDateTime);

            #region IDisposable Members

            public void Dispose()
            {
                Inner.Dispose();
            }
            #endregion
        }

        private class StateGatedItem<TState> : GatedItem
        {
            internal TState State;
            internal Func<IScheduler, TState, IDisposable> Action;

            internal override void InnerSchedule(DateTimeOffset referenceDateTime)
            {
                // Items that were disposed while waiting are dropped at opening.
                if(IsDisposed) { return; }
                // A named inner scheduler receives the item through InternalSchedule, so the
                // original topmost scheduler travels with it; any other scheduler gets a plain
                // Schedule at the absolute time.
                var namedScheduler = Scheduler as INamedScheduler;
                if(namedScheduler == null)
                {
                        Inner.Disposable = Scheduler.Schedule(State, referenceDateTime + DueTimeOffset, Action);
                }
                else
                {
                    Inner.Disposable = namedScheduler.InternalSchedule(TopMostScheduler, State, referenceDateTime + DueTimeOffset, Action);
                }
            }
        }


    }
}
