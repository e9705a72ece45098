/*
 * Runs scheduled actions one at a time on a single thread that is created lazily. The queued item
 * with the smallest priority number runs first, and among equal numbers the one enqueued earliest
 * runs first. Callers enqueue under _gate and set _evt. The loop thread waits on _evt, resets it
 * when the queue drains, then dequeues and invokes items outside the lock and swallows their
 * exceptions. A delayed action first becomes an immediate placeholder that arms a one-shot Timer,
 * and the timer callback enqueues the real action. PriorityScheduler views share the parent's
 * queue at a fixed priority, and the optional SchedulerPerformance records how long each run took
 * per originating scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Concurrency
{
    public sealed class PriorityEventLoopScheduler : IPriorityEventLoopScheduler, IDisposableNamedScheduler
    {
        /// <summary>
        /// Int32.MaxValue is the largest key, so default work runs after any item scheduled with a
        /// smaller explicit priority.
        /// </summary>
        private const int DefaultPriority = Int32.MaxValue;

        // single-threaded event queue/"loop" 
        private readonly ManualResetEvent _evt;
        private readonly string _name;
        /// <summary>
        /// Null unless performanceMeasurement was requested; EnsureThread selects
        /// RunWithPerformance only when it is non-null.
        /// </summary>
        private readonly SchedulerPerformance _performance;
        /// <summary>
        /// Min-heap keyed by priority number. The scheduling methods and the loop access it only
        /// while holding _gate.
        /// </summary>
        private readonly PriorityQueue<ScheduledItem<int>> _queue;
        // synchronization data structures for coordination
        private readonly object _gate = new object();
        // factory to spin up the associated thread
        private readonly Func<ThreadStart, string, Thread> _threadFactory;
        /// <summary>
        /// Per-instance sequence number drawn from the static counter at construction; it appears
        /// in the default name.
        /// </summary>
        private readonly int _no = Interlocked.Increment(ref _counter);
        private readonly SerialDisposable _currentDisposable = new SerialDisposable();
        /// <summary>
        /// One-shot timers armed by delayed Schedule calls. An entry is removed when its timer
        /// fires or when its placeholder is disposed.
        /// </summary>
        private readonly List<Timer> _timers = new List<Timer>(); 
        static int _counter; 
        /// <summary>
        /// Set by Dispose under _gate. Once it is true, the loop leaves at its next check and new
        /// Schedule calls enqueue nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Null until the first Schedule call. The loop clears it when ExitIfEmpty lets it stop, so
        /// the next Schedule call starts a fresh thread.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// When true, the loop thread ends as soon as it finds the queue empty instead of waiting
        /// for more work. The constructor sets it to false.
        /// </summary>
        internal bool ExitIfEmpty
        {
            get; set;
        }

        #region Clock

        /// <summary>
        /// UTC wall-clock time. Absolute due times are turned into delays against this value.
        /// </summary>
        public DateTimeOffset Now
        {
            get { return DateTimeOffset.UtcNow; }
        }

        #endregion

        /// <summary>
        /// The returned view has no queue or thread of its own; its work runs on this loop's thread
        /// at the given priority.
        /// </summary>
        public INamedScheduler CreatePriorityScheduler(int priority, string name)
        {
            return new PriorityScheduler(this, priority, name);
        }

        public ISchedulerPerformanceSource Performance
        {
            get { return _performance; }
        }

        #region Contructors

        public PriorityEventLoopScheduler(string name = null)
            : this(threadFactory: null, name: name)
        {
        }

        /// <summary>
        /// A null factory falls back to a background thread, and a null name becomes "Event Loop #"
        /// plus _no. With performanceMeasurement, usage is sampled every two seconds on a separate
        /// event-loop thread named Performance. No thread starts here, and the queue begins with
        /// room for 1024 items.
        /// </summary>
        public PriorityEventLoopScheduler(Func<ThreadStart, string, Thread> threadFactory = null, string name = null, bool performanceMeasurement = false)
        {
            _threadFactory = threadFactory ?? DefaultThreadFactory;
            _name = name ?? ("Event Loop #" + _no);
            if(performanceMeasurement)
            {
                _performance = new SchedulerPerformance(
                    TimeSpan.FromSeconds(2),
                    new EventLoopScheduler(ts => new Thread(ts) { Name = "Performance" }));
            }
            _evt = new ManualResetEvent(false);
            _queue = new PriorityQueue<ScheduledItem<int>>(1024);
            ExitIfEmpty = false;
        }

        #endregion

        #region Thread Factory

        private static Thread DefaultThreadFactory(ThreadStart a, string name)
        {
            // A background thread does not keep the process alive after foreground threads end.
            var thread = new Thread(a) { Name = name, IsBackground = true };

            return thread;
        }

        #endregion

        #region On-Demand Thread Spin Up

        /// <summary>
        /// Schedule calls this only while holding _gate, and the loop clears _thread under the same
        /// lock, so two callers cannot both create a thread.
        /// </summary>
        private void EnsureThread()
        {
            if(_thread == null)
            {
                _thread = _threadFactory(Performance == null ? (ThreadStart)Run : RunWithPerformance, _name);
                _thread.Start();
            }
        }

        #endregion

        #region Scheduler Thread Event Loop

        /// <summary>
        /// Each pass blocks on the event, then under _gate checks for disposal and for an empty
        /// queue. The lock is released and taken again before dequeuing. This works because only
        /// the loop thread dequeues, so a count seen as non-zero is still non-zero on the second
        /// take.
        /// </summary>
        private void Run()
        {
            while(true)
            {
                _evt.WaitOne();

                var lockTaken = false;
                try
                {
                    Monitor.Enter(_gate, ref lockTaken);
                    if(_disposed)
                    {
                        break;
                    }
                    if(_queue.Count == 0)
                    {
                        // The reset happens under _gate, and Schedule sets the event under the
                        // same lock, so a concurrent enqueue cannot have its signal erased and be
                        // left waiting.
                        _evt.Reset();
                        if (ExitIfEmpty)
                        {
                            // Clearing _thread under the lock makes the next Schedule call start a
                            // new thread instead of relying on this one, which is exiting.
                            _thread = null;
                            break;
                        }

                        continue;
                    }
                }
                finally
                {
                    if(lockTaken)
                    {
                        Monitor.Exit(_gate);
                    }
                }

                ScheduledItem<int> next = null;
                var dequeued = false;
                try
                {
                    Monitor.Enter(_gate, ref dequeued);
                     next = _queue.Dequeue();
                }
                finally
                {
                    if(dequeued)
                    {
                        Monitor.Exit(_gate);
                    }
                }
                // Items whose Disposable was disposed before they ran are skipped. Exceptions
                // thrown by an action are swallowed so the loop keeps serving the queue.
                if(!next.IsCancelled)
                {
                    try
                    {
                        next.Invoke();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Same loop as Run, except each invocation is timed and attributed to the item's
        /// originating scheduler.
        /// </summary>
        private void RunWithPerformance()
        {
            while (true)
            {
                _evt.WaitOne();

                var lockTaken = false;
                try
                {
                    Monitor.Enter(_gate, ref lockTaken);
                    if (_disposed)
                    {
                        break;
                    }
                    if (_queue.Count == 0)
                    {
                        _evt.Reset();
                        if (ExitIfEmpty)
                        {
                            _thread = null;
                            break;
                        }

                        continue;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_gate);
                    }
                }

                ScheduledItem<int> next = null;
                var dequeued = false;
                try
                {
                    Monitor.Enter(_gate, ref dequeued);
                    next = _queue.Dequeue();
                }
                finally
                {
                    if (dequeued)
                    {
                        Monitor.Exit(_gate);
                    }
                }
                if (!next.IsCancelled)
                {
                    try
                    {
                        // The using block ends the measurement even when the action throws.
                        using(_performance.MeasureForScheduler(next.Scheduler))
                        {
                            next.Invoke();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region Scheduling

        /// <summary>
        /// Wraps the action in a queue item and returns the item's Disposable. Disposing it before
        /// the item runs cancels the item, and disposing it afterwards disposes whatever the action
        /// returned. A null action throws before the lock is taken. After Dispose, nothing is
        /// enqueued and Disposable.Empty is returned.
        /// </summary>
        public IDisposable Schedule<TState>(IScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action, int priority)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            var si = new ScheduledItem<int, TState>(topMostScheduler, state, action, priority);
            var lockTaken = false;
            try
            {
                Monitor.Enter(_gate, ref lockTaken);
                if (_disposed)
                {
                    return Disposable.Empty;
                }
                _queue.Enqueue(si);

                // Setting the event and starting the thread inside the lock keeps the loop from
                // resetting the event between the enqueue and the signal.
                _evt.Set();
                EnsureThread();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_gate);
                }
            }

            return si.Disposable;
        }

        /// <summary>
        /// A delay that Normalize clamps to zero runs through the immediate overload. Otherwise a
        /// placeholder item with the same priority is queued. When the loop runs the placeholder,
        /// it arms a one-shot thread-pool Timer, and the timer callback enqueues the real action
        /// into job. Disposing the returned composite stops the timer through the placeholder and
        /// cancels the real item through job. For example, a 500 ms delay starts counting only once
        /// the placeholder reaches the head of the queue.
        /// </summary>
        public IDisposable Schedule<TState>(IScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            dueTime = Scheduler.Normalize(dueTime);
            if (dueTime == TimeSpan.Zero)
            {
                return this.Schedule(topMostScheduler, state, action, priority);
            }

            var job = new SingleAssignmentDisposable();
            return new CompositeDisposable(this.Schedule(
                topMostScheduler,
                default(TState),
                (scheduler2, state2) => {
                    var timer = default(Timer);
                    // The timer is declared before it is assigned so its own callback can refer to
                    // it when removing it from _timers.
                    timer = new Timer(_ =>
                    {
                        try
                        {
                            try
                            {
                                // Any exception from enqueuing is swallowed, and the finally block
                                // removes the timer from _timers either way.
                                job.Disposable = this.Schedule(topMostScheduler, state, action, priority);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        finally
                        {
                            _timers.Remove(timer);
                        }
                    });
                    // A period of -1 ms disables repetition, so the timer fires exactly once.
                    timer.Change(dueTime, TimeSpan.FromMilliseconds(-1));
                    // The list keeps a reference to the timer until it fires or is cancelled.
                    _timers.Add(timer);

                    // This value becomes the placeholder item's disposable, so disposing the
                    // returned composite disposes the pending timer.
                    return (Disposable.Create(() =>
                        {
                            timer.Dispose();
                            _timers.Remove(timer);
                        }));

                },
                priority), job);
        }
        public IDisposable Schedule<TState>(IScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Converts the absolute time to a delay against UTC Now; for example, a time 3 s ahead
            // becomes a 3 s delay. A past time gives a negative delay, which the TimeSpan overload
            // normalizes to immediate execution.
            return this.Schedule(topMostScheduler, state, dueTime - this.Now, action, priority);
        }

        #endregion

        #region Scheduling (Default Priority)

        IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            // Plain IScheduler calls use this loop as the top-most scheduler and the default
            // priority, which is the largest number.
            return this.Schedule(this, state, dueTime, action, DefaultPriority);
        }

        IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return this.Schedule(this, state, dueTime, action, DefaultPriority);
        }

        IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return this.Schedule(this, state, action, DefaultPriority);
        }

        #endregion

        #region INamedScheduler Implementation

        IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
        {
            // Named-scheduler calls keep the caller's top-most scheduler. The action receives it,
            // and performance measurement attributes the run to it.
            return this.Schedule(topMostScheduler, state, action, DefaultPriority);
        }

        IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return this.Schedule(topMostScheduler, state, dueTime, action, DefaultPriority);
        }

        IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return this.Schedule(topMostScheduler, state, dueTime, action, DefaultPriority);
        }

        public INamedScheduler Parent
        {
            // This loop is the root of the named-scheduler chain, so it has no parent.
            get { return null; }
        }

        public string Name
        {
            get { return _name; }
        }

        #endregion

        #region ToString() Override

        public override string ToString()
        {
            return this.GetFullName();
        }

        #endregion

        #region Dispose a la IDisposable

        /// <summary>
        /// Marks the loop disposed and sets the event so a waiting loop thread wakes, sees
        /// _disposed and leaves the loop without running the remaining items. The event handle is
        /// disposed only after the lock is released.
        /// </summary>
        public void Dispose()
        {
            _currentDisposable.Dispose();

            lock (_gate)
            {
                _disposed = true;
                _evt.Set();
            }

            _evt.Dispose();
        }

        /// <summary>
        /// View with a fixed priority that forwards every call to the parent's queue. The
        /// IScheduler methods pass the view itself as the top-most scheduler, so actions receive
        /// the view as their IScheduler. The InternalSchedule methods pass on the caller's top-most
        /// scheduler so chains of named schedulers keep their outermost member.
        /// </summary>
        private class PriorityScheduler : INamedScheduler
        {
            private readonly PriorityEventLoopScheduler _parent;
            private readonly int _priority;
            private readonly string _name;

            public PriorityScheduler(PriorityEventLoopScheduler parent, int priority, string name)
            {
                _parent = parent;
                _priority = priority;
                _name = name;
            }

            #region Clock

            public DateTimeOffset Now
            {
                get { return _parent.Now; }
            }

            #endregion

            #region IScheduler Implementation

            IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            {
                return _parent.Schedule(this, state, action, _priority);
            }

            IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return _parent.Schedule(this, state, dueTime, action, _priority);
            }

            IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return _parent.Schedule(this, state, dueTime, action, _priority);
            }

            #endregion

            #region INamedScheduler Implementation

            public INamedScheduler Parent
            {
                get { return _parent; }
            }

            public string Name
            {
                get { return _name; }
            }

            public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
            {
                return _parent.Schedule(topMostScheduler, state, action, _priority);
            }

            public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return _parent.Schedule(topMostScheduler, state, dueTime, action, _priority);
            }

            public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return _parent.Schedule(topMostScheduler, state, dueTime, action, _priority);
            }

            

            #endregion

            #region ToString() Override

            public override string ToString()
            {
                return this.GetFullName();
            }

            #endregion
        }

        /// <summary>
        /// Queue entry ordered by DueTime, which here holds the priority number rather than a time.
        /// Its SingleAssignmentDisposable serves both as the cancellation flag and as the owner of
        /// whatever the action returns.
        /// </summary>
        internal abstract class ScheduledItem<TAbsolute> : IScheduledItem<TAbsolute>, IComparable<ScheduledItem<TAbsolute>>
        {
            protected internal readonly IScheduler Scheduler;
            private readonly IComparer<TAbsolute> _comparer;
            // this is disposable in order to avoid contention with the scheduler's resources **and** race conditions
            private readonly SingleAssignmentDisposable _disposable = new SingleAssignmentDisposable();

            protected abstract IDisposable InvokeCore();

            protected ScheduledItem(IScheduler scheduler, TAbsolute priority, IComparer<TAbsolute> comparer)
            {
                DueTime = priority;
                Scheduler = scheduler;
                _comparer = comparer;
            }

            #region Invoke & Cancel
            public void Invoke()
            {
                // If the item was cancelled while the action ran, this assignment disposes the
                // action's result at once.
                _disposable.Disposable = InvokeCore();
            }
            #endregion
            public TAbsolute DueTime { get; private set; }

            #region IScheduledItem<TAbsolute> Implementation

            public IDisposable Disposable { get { return _disposable; } }

            public bool IsCancelled { get { return _disposable.IsDisposed; } }

            #endregion IScheduledItem<TAbsolute>

            #region IComprable<TAbsolute> Implementation
            public int CompareTo(ScheduledItem<TAbsolute> other)
            {
                // Compares priorities only. Ties are broken by the insertion id in PriorityQueue,
                // not here.
                return _comparer.Compare(DueTime, other.DueTime);
            }
            #endregion
        }

        /// <summary>
        /// Stores the state and the action. The shorter constructor orders priorities with
        /// Comparer&lt;TAbsolute&gt;.Default, so for int a smaller number sorts first.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("Due={DueTime}, Priority={_priority}, Cancelled={IsCancelled}, Scheduler={_scheduler}")]
        internal class ScheduledItem<TAbsolute, TValue> : ScheduledItem<TAbsolute>
        {
            private readonly TValue _state;
            private readonly Func<IScheduler, TValue, IDisposable> _action;

            public ScheduledItem(IScheduler scheduler, TValue state, Func<IScheduler, TValue, IDisposable> action, TAbsolute priority, IComparer<TAbsolute> comparer)
                : base(scheduler, priority, comparer)
            {
                _state = state;
                _action = action;
            }

            public ScheduledItem(IScheduler scheduler, TValue state, Func<IScheduler, TValue, IDisposable> action, TAbsolute priority)
                :this(scheduler, state, action, priority, Comparer<TAbsolute>.Default)
            {
            }

            protected override IDisposable InvokeCore()
            {
                // The action receives the scheduler stored in the item, which is the top-most
                // scheduler given to Schedule, together with the stored state.
                return _action(Scheduler, _state);
            }
        }

        #endregion

        #region Queue Implementation

        // Priority queue Implementation -the complexities in this class aim for 
        // amortized O(log n) insertion/removal, while "resizing" at most log(n) times.
        // Guarantees increasingly occupied arrays in increasingly larger "chunks";
        internal class PriorityQueue<T> where T : IComparable<T>
        {
            /// <summary>
            /// Array-backed binary heap with the highest-priority item at index 0. The children of
            /// slot i are 2i+1 and 2i+2, and its parent is (i-1)/2.
            /// </summary>
            private IndexedItem[] _items;
            private int _size = 0;

            public int Count { get { return _size; } }

            /// <summary>
            /// Pairs each value with an insertion id so equal values dequeue in insertion order.
            /// For example, two priority-5 items with ids 10 and 11 come out in the order 10, then
            /// 11.
            /// </summary>
            private struct IndexedItem : IComparable<IndexedItem>
            {
                public T Value;
                public int Id;

                public int CompareTo(IndexedItem other)
                {
                    var res = Value.CompareTo(other.Value);
                    if (res == 0)
                        res = Id.CompareTo(other.Id);
                    return res;
                }
            }

            public PriorityQueue(int capacity)
            {
                _items = new IndexedItem[capacity];
                _size = 0;
            }

            private bool IsHigherPriority(int left, int right)
            {
                return _items[left].CompareTo(_items[right]) < 0;
            }

            /// <summary>
            /// Sift-up after an insertion: swaps the item with its parent while it orders before
            /// the parent. At index 0, (0-1)/2 is 0 under C# integer division, so the parent ==
            /// index test ends the recursion at the root.
            /// </summary>
            private void Percolate(int index)
            {
                if (index >= _size || index < 0)
                    return;
                var parent = (index - 1) / 2;
                if (parent < 0 || parent == index)
                    return;

                if (IsHigherPriority(index, parent))
                {
                    var tmp = _items[index];
                    _items[index] = _items[parent];
                    _items[parent] = tmp;

                    Percolate(parent);
                }
            }

            private void Heapify()
            {
                Heapify(0);
            }

            /// <summary>
            /// Sift-down: swaps the item with whichever child orders first, until neither child
            /// orders before it.
            /// </summary>
            private void Heapify(int index)
            {
                if (index >= _size || index < 0)
                    return;

                var left = 2 * index + 1;
                var right = 2 * index + 2;
                var first = index;

                if (left < _size && IsHigherPriority(left, first))
                    first = left;
                if (right < _size && IsHigherPriority(right, first))
                    first = right;

                if (first != index)
                {
                    var tmp = _items[index];
                    _items[index] = _items[first];
                    _items[first] = tmp;
                    Heapify(first);
                }
            }
            public T Peek()
            {
                if (_size == 0)
                    throw new InvalidOperationException("Heap is empty.");

                return _items[0].Value;
            }

            /// <summary>
            /// Moves the last item into the hole, clears the vacated slot so its reference is
            /// released, and sifts down from the root. When fewer than a quarter of the slots are
            /// used, the array halves; for example, a capacity of 1024 drops to 512 once the size
            /// falls to 255.
            /// </summary>
            private void RemoveAt(int index)
            {
                _items[index] = _items[--_size];
                _items[_size] = new IndexedItem();
                Heapify();

                if (_size < (_items.Length / 4))
                {
                    var tmp = _items;
                    _items = new IndexedItem[_items.Length / 2];
                    System.Array.Copy(tmp, 0, _items, 0, _size);
                }
            }

            /// <summary>
            /// Peek throws InvalidOperationException on an empty heap. The loop calls Dequeue only
            /// after it has seen a non-zero Count.
            /// </summary>
            public T Dequeue()
            {
                var result = Peek();
                RemoveAt(0);

                return result;
            }

            /// <summary>
            /// Static, so all queues with the same T share one sequence. Interlocked keeps ids
            /// unique across threads, and the first id is int.MinValue + 1.
            /// </summary>
            private static int count = int.MinValue;

            /// <summary>
            /// Doubles the array when it is full, so the 1025th item grows 1024 slots to 2048. The
            /// new item then sifts up from the end.
            /// </summary>
            public void Enqueue(T item)
            {
                if (_size >= _items.Length)
                {
                    var tmp = _items;
                    _items = new IndexedItem[_items.Length * 2];
                    System.Array.Copy(tmp, _items, tmp.Length);
                }

                var i = _size++;
                _items[i] = new IndexedItem {Value = item, Id = Interlocked.Increment(ref count)};

                Percolate(i);
            }

            /// <summary>
            /// Linear search with the default equality comparer. Only the first match is removed.
            /// </summary>
            public bool Remove(T item)
            {
                for (int i = 0; i < _size; i++)
                {
                    if (EqualityComparer<T>.Default.Equals(_items[i].Value, item))
                    {
                        RemoveAt(i);
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region SchedulerPerformance

        /// <summary>
        /// Accumulates how long each invoked item ran, together with its scheduler, over the
        /// current period. MeasureForScheduler starts timing and returns a disposable that ends it
        /// through CompleteCurrent. Usage emits one SchedulerPerformancePeriod per PeriodLength
        /// tick on the working scheduler. Publish and RefCount share that tick among subscribers,
        /// and the first subscriber of a connection triggers Flush.
        /// </summary>
        private class SchedulerPerformance : ISchedulerPerformanceSource, IDisposable
        {
            private readonly IScheduler _workingScheduler;
            private IDisposable _disposable;
            private IScheduler _currentScheduler;
            private DateTimeOffset _currentStart;
            private readonly IList<SchedulerPerformancePeriodUsage> _currentPeriodUsage = new List<SchedulerPerformancePeriodUsage>();
            private readonly object _gate = new object();
            private DateTimeOffset _periodBegin;

            public TimeSpan PeriodLength { get; private set; }

            public SchedulerPerformance(TimeSpan periodLength, IScheduler workingScheduler)
            {
                PeriodLength = periodLength;
                _workingScheduler = workingScheduler;
                Usage =
                    Observable
                        .Interval(periodLength, _workingScheduler)
                        .Select(_ => GetAccumulatedActivity())
                        .DoOnSubscribe(() => Flush())
                        .Publish()
                        .RefCount();
            }

            public IObservable<SchedulerPerformancePeriod> Usage { get; private set; }

            /// <summary>
            /// If an item is running at the tick, its measurement is closed and restarted at once,
            /// so the time so far counts in this period and the rest in the next. Monitor is
            /// re-entrant, so the nested calls that lock _gate again work here. The sum of all
            /// recorded durations goes in the argument after the period length. For example, a 2 s
            /// period with runs of 300 ms and 200 ms passes 500 ms there. The list is then cleared
            /// and a new period begins.
            /// </summary>
            private SchedulerPerformancePeriod GetAccumulatedActivity()
            {
                var now = _workingScheduler.Now;
                lock(_gate)
                {
                    var periodLength = now - _periodBegin;
                    if(_currentScheduler != null)
                    {
                        var currentScheduler = _currentScheduler;
                        CompleteCurrent();
                        MeasureForScheduler(currentScheduler);
                    }

                    var usages = _currentPeriodUsage.ToArray();
                    var idleTicks = usages.Sum(u => u.Duration.Ticks);
                    
                    var res = new SchedulerPerformancePeriod(
                        _periodBegin,
                        periodLength,
                        new TimeSpan(idleTicks),
                        usages);

                    _periodBegin = _workingScheduler.Now;
                    _currentPeriodUsage.Clear();
                    return res;
                }
            }

            /// <summary>
            /// Discards usage recorded before the subscription and starts the period at the current
            /// time.
            /// </summary>
            private void Flush()
            {
                lock (_gate)
                {
                    _currentPeriodUsage.Clear();
                }

                _periodBegin = _workingScheduler.Now;
            }

            /// <summary>
            /// Records the scheduler and start time under _gate. _disposable always holds the most
            /// recently created ending action.
            /// </summary>
            internal IDisposable MeasureForScheduler(IScheduler scheduler)
            {
                _disposable = new DisposableAction(CompleteCurrent);
                lock(_gate)
                {
                    _currentScheduler = scheduler;
                    _currentStart = _workingScheduler.Now;
                }
                return _disposable;
            }

            /// <summary>
            /// Returns early if no measurement was ever started or if the current one has already
            /// been closed, so each start is recorded at most once. Its duration is measured up to
            /// the time read before the lock is taken.
            /// </summary>
            private void CompleteCurrent()
            {
                if(_disposable == null)
                {
                    return;
                }
                var now = _workingScheduler.Now;

                lock(_gate)
                {
                    if(_currentScheduler == null)
                    {
                        return;
                    }

                    var duration = now - _currentStart;
                    _currentPeriodUsage.Add(new SchedulerPerformancePeriodUsage(_currentScheduler, duration));
                    _currentScheduler = null;
                }
            }

            /// <summary>
            /// Ends any measurement still in progress through the most recently created ending
            /// action.
            /// </summary>
            public void Dispose()
            {
                if(_disposable != null)
                {
                    _disposable.Dispose();
                }
            }
        }

        #endregion
    }
}
