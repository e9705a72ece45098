/*
 * Runs scheduled actions on worker loops in priority order, with the smallest priority value
 * first. Schedule pushes each item onto a lock-free stack (_head) with CompareExchange, then calls
 * EnsureThread and WakeUp. Run, driven by a derived class with one semaphore per worker, moves
 * that stack into a binary heap under _gate (FillQueue) and dequeues one item at a time. Delayed
 * work goes through BuildTimer and re-enters Schedule when the timer fires. GetPerformanceStats
 * turns on profiling; Run then records a duration, wait time and outcome for each item under
 * _usageGate, and each period emits and clears those records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.PlatformServices;
using System.Reactive.Subjects;
using System.Threading;
using Windows.System.Threading;
using velneNex.Umbrella.Services.Concurrency.Profiling;
using velneNex.Umbrella.Extensions;
using System.Reactive.Linq;
namespace velneNex.Umbrella.Concurrency
{
	public abstract class PriorityEventLoopSchedulerBeta : IPriorityEventLoopScheduler
	{
		/// <summary>
		/// Items scheduled without a priority compare after every smaller value, so they run after
		/// all explicitly prioritised work.
		/// </summary>
		private const int DefaultPriority = int.MaxValue;

		/// <summary>
		/// Receives every exception thrown by an invoked item; an exception from a subscriber's
		/// OnNext is swallowed in Run.
		/// </summary>
		private readonly Subject<Exception> _unhandleException = new Subject<Exception>();
		/// <summary>
		/// Guards the profiling fields shared between the worker loops and the GetPerformanceStats
		/// pipeline.
		/// </summary>
		private readonly object _usageGate = new object();
		private readonly string _name;
		/// <summary>
		/// Guards _queue and _disposed; the heap itself has no locking.
		/// </summary>
		private readonly object _gate = new object();
		private readonly PriorityQueue<ScheduledItem> _queue;
		/// <summary>
		/// Newest scheduled item, linked back to older ones; FillQueue swaps it to null and takes
		/// the whole chain at once.
		/// </summary>
		private LinkedItem _head;
		private bool _disposed;

		/// <summary>
		/// Should the scheduler end when it has exhausted its queue?
		/// </summary>
		/// <remarks>
		/// This is useful for a case where you want to periodically recreate 
		/// the scheduler rather than let it run for the lifetime of the app.
		/// </remarks>
		public bool ExitIfEmpty { get; set; }

		#region Profiling
		/// <summary>
		/// One-shot flag; it is never reset, so profiling can be requested once per instance.
		/// </summary>
		private bool _performanceCalled;
		/// <summary>
		/// Volatile because Run reads these outside _usageGate, both before and after invoking an
		/// item.
		/// </summary>
		private volatile bool _usageIsActive;
		private volatile IScheduler _usageCurrentScheduler;
        /// <summary>
        /// Start of the currently measured Executing slice; reset on subscription and at every
        /// period boundary.
        /// </summary>
        private DateTimeOffset _usageCurrentStart;
		private readonly List<ISchedulerPerformancePeriodUsage> _usagesAccumulator = new List<ISchedulerPerformancePeriodUsage>();
		#endregion

		/// <summary>
		/// Creates a new instance of <see cref="PriorityEventLoopSchedulerBeta"/>.
		/// </summary>
		/// <param name="name">The name of this instance.</param>
		protected PriorityEventLoopSchedulerBeta(string name)
		{
			_name = name;
			// 1024 is both the starting array length and the floor below which RemoveAt never
			// shrinks the heap.
			_queue = new PriorityQueue<ScheduledItem>(1024);
			ExitIfEmpty = false;
		}

		/// <summary>
		/// The returned scheduler shares this loop and its heap and tags everything it schedules
		/// with the given priority.
		/// </summary>
		public INamedScheduler CreatePriorityScheduler(int priority, string name)
		{
			return new PriorityScheduler(this, priority, name);
		}

		#region IScheduler
		public DateTimeOffset Now
		{
			get { return DateTimeOffset.UtcNow; }
		}

		public IObservable<Exception> UnhandleExceptions
		{
			get { return _unhandleException; }
		}

        public virtual ushort NumberOfThreads { get { return 1; } }

		/// <summary>
		/// A second call throws even after the first stream has ended. Publish().RefCount() shares
		/// one interval among all subscribers, so the subscribe and finally hooks run once per
		/// connection, switching _usageIsActive on and off.
		/// </summary>
		public IObservable<ISchedulerPerformancePeriod> GetPerformanceStats(IScheduler workingScheduler, TimeSpan period)
		{
			lock (_usageGate)
			{
				if (_performanceCalled)
				{
					throw new InvalidOperationException("Cannot call this method twice");
				}
				_performanceCalled = true;
			}

			// Captured by the Select closure and passed by ref, so each tick measures from the
			// previous tick: ticks at 10:00:00 and 10:00:01.2 yield a period of 1.2s.
			var currentPeriodStart = DateTimeOffset.Now;
			return Observable.Interval(period, workingScheduler)
				.Select(_ => GetAccumulatedUsage(ref currentPeriodStart))
				.DoOnSubscribe(() =>
					{
						lock (_usageGate)
						{
							_usageCurrentStart = Now;
							_usageIsActive = true;
						}
					})
				.Finally(() =>
					{
						lock (_usageGate)
						{
							_usageIsActive = false;
						}
					})
				.Publish()
				.RefCount();
		}

		/// <summary>
		/// If an item is running at tick time, its time since the last boundary is recorded as an
		/// Executing slice and the boundary moves to now. Every record is then handed out exactly
		/// once, because the list is copied and cleared.
		/// </summary>
		private ISchedulerPerformancePeriod GetAccumulatedUsage(ref DateTimeOffset periodStart)
		{
			DateTimeOffset start;
			TimeSpan periodLength;
			ISchedulerPerformancePeriodUsage[] accumulated;
			lock (_usageGate)
			{
				var currentTime = Now;
				start = periodStart;
				periodLength = currentTime - periodStart;
				if (_usageCurrentScheduler != null)
				{
					var current = new SchedulerPerformancePeriodUsage
					{
						Duration = currentTime - _usageCurrentStart,
						State = SchedulerPerformancePeriodStateType.Executing,
						Scheduler = _usageCurrentScheduler,
					};
					_usagesAccumulator.Add(current);
					_usageCurrentStart = currentTime;
				}
				accumulated = _usagesAccumulator.ToArray();
				_usagesAccumulator.Clear();
				periodStart = currentTime;
			}
			return new SchedulerPerformancePeriod(start, periodLength, accumulated);
		}
		#endregion

		#region Run
		/// <summary>
		/// Worker loop. It blocks on the semaphore while nothing is pending, returns or breaks when
		/// ExitIfEmpty finds no work, and breaks on the first pass after Dispose.
		/// </summary>
		protected void Run(SemaphoreSlim semaphore)
		{
			Stopwatch stopwatch = null;
			TimeSpan waitTime = TimeSpan.Zero;
			while (true)
			{
				int queueCount;
				lock (_gate)
				{
					queueCount = _queue.Count;
				}
				// _head is read without a lock; a concurrent Schedule still calls WakeUp after its
				// push, and SemaphoreSlim keeps that release counted, so Wait cannot miss it.
				if (_head == null && queueCount == 0)
				{
					if (ExitIfEmpty)
					{
						return;
					}
					semaphore.Wait();
				}

				FillQueue();

				ScheduledItem item;
				lock (_gate)
				{
					// Checked after waking, which is why Dispose calls WakeUp.
					if (_disposed)
					{
						break;
					}
					// Another worker may have dequeued the item that caused this wake-up; loop
					// back and wait again.
					if (_queue.Count == 0)
					{
						if (ExitIfEmpty)
						{
							CleanupThread();
							break;
						}
						continue;
					}
					item = _queue.Dequeue();
				}

				// The profiling flag can change while the item runs; the check at the end repeats
				// it.
				if (_usageIsActive)
				{
					lock (_usageGate)
					{
						_usageCurrentScheduler = item.Scheduler;
						stopwatch = Stopwatch.StartNew();
						waitTime = item.WaitTime;
					}
				}
				// Cancelled items still go through the heap and are skipped here, but they are
				// reported with the Cancelled state.
				var cancelled = item.IsCancelled;
				Exception theException = null;
				try
				{
					if (!cancelled)
					{
						// The disposable the action returns is stored in the item's handle, so
						// disposing the handle later disposes it too.
						item.Invoke();
					}
				}
				catch (Exception ex)
				{
					theException = ex;
					/// This is best effort, we can't stop anything that is listening
					/// for the UnhandledExceptions event from calling something that
					/// can cause exception
					try
					{
						_unhandleException.OnNext(ex);
					}
					catch
					{
					}
				}

				if (_usageIsActive && _usageCurrentScheduler != null) // current scheduler might be null if _usageIsActive set false before
				{
					lock (_usageGate)
					{
						// Precedence: an exception gives Faulted even if the item was cancelled;
						// otherwise Cancelled, otherwise Completed.
						var usageState = cancelled ? SchedulerPerformancePeriodStateType.Cancelled : SchedulerPerformancePeriodStateType.Completed;
						usageState = theException != null ? SchedulerPerformancePeriodStateType.Faulted : usageState;
						var usage = new SchedulerPerformancePeriodUsage
						{

							Duration = stopwatch.Elapsed,
							WaitTime = waitTime,
							CallStack = item.CallStack,
							State = usageState,
							Scheduler = _usageCurrentScheduler,
						};
						_usagesAccumulator.Add(usage);
					}
					// Restarting the wait for next item
					_usageCurrentScheduler = null;
				}
			}
		}

		/// <summary>
		/// Walks the taken chain from newest to oldest, so newer items get smaller ids. If A and
		/// then B are scheduled at priority 5 before a fill, B is enqueued first and runs first.
		/// </summary>
		private void FillQueue()
		{
			var remainingItems = Interlocked.Exchange(ref _head, null);
			if (remainingItems != null)
			{
				lock (_gate)
				{ /// While we dequeue items from the bag, it is important to take into account
					/// that the items may have been cancelled, so when we dequeue items we should
					/// ignore the ones that we were cancelled
					while (remainingItems != null)
					{
						_queue.Enqueue(remainingItems.Item);
						remainingItems = remainingItems.Previous;
					}
				}

				// Releases every worker's semaphore so that idle workers also pull from the
				// refilled heap.
				WakeUp();
			}
		}

		protected abstract void CleanupThread();
		protected abstract void WakeUp();
		#endregion

		/// <summary>
		/// Immutable node; a fully built node is published in one CompareExchange, so readers never
		/// see it half-filled.
		/// </summary>
		private sealed class LinkedItem
		{
			public LinkedItem(ScheduledItem item, LinkedItem previous)
			{
				Item = item;
				Previous = previous;
			}

			public LinkedItem Previous { get; private set; }
			public ScheduledItem Item { get; private set; }
		}

		#region Schedule
		/// <summary>
		/// These overloads pass this loop as the scheduler the action receives.
		/// </summary>
		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			return Schedule((IScheduler)this, state, action, priority);
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			return Schedule((IScheduler)this, state, dueTime, action, priority);
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			return Schedule((IScheduler)this, state, dueTime, action, priority);
		}


		/// <summary>
		/// A call stack is captured only while ProfilingScheduler reports profiling and a
		/// SchedulerContext exists; _usageIsActive decides whether the item times its wait.
		/// </summary>
		public IDisposable Schedule<TState>(IScheduler scheduler, TState state, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			string callStack = null;
			if (ProfilingScheduler.IsProfilingActive && SchedulerContext.Current != null)
			{
				callStack = SchedulerContext.Current.ToString();
			}
			var item = new ScheduledItem<TState>(scheduler, state, action, priority, _usageIsActive, callStack);
			LinkedItem original;
			LinkedItem newValue;
			// Retries whenever another thread replaced _head between the read and the exchange.
			do
			{
				original = _head;
				newValue = new LinkedItem(item, original);
			} while (!(Interlocked.CompareExchange(ref _head, newValue, original) == original));
			// Workers are created lazily on the first Schedule; WakeUp then signals them.
			EnsureThread();
			WakeUp();
			// After Dispose the item is still pushed, but the caller gets a handle that cannot
			// cancel it.
			return _disposed ? Disposable.Empty : item.Disposable;
		}

		protected abstract void EnsureThread();

		public IDisposable Schedule<TState>(IScheduler source, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			// Negative delays become zero, so a due time of -5s runs the action immediately at its
			// priority.
			dueTime = Scheduler.Normalize(dueTime);
			if (dueTime == TimeSpan.Zero)
			{
				return Schedule(source, state, action, priority);
			}

			// A delayed job is first queued at its priority to start a timer; when the timer
			// fires, the real job is queued again at the same priority and kept in job, so the
			// returned handle still cancels it. Exceptions from that second Schedule call are
			// swallowed inside the timer callback.
			var job = new SingleAssignmentDisposable();
			// Disposing the result before the first item runs marks that item cancelled, so no
			// timer is ever built; afterwards it disposes the timer handle returned by BuildTimer.
			return new CompositeDisposable(Schedule(source, default(TState),
							(scheduler2, state2) => BuildTimer(dueTime, () =>
								{
									try
									{
										job.Disposable = Schedule(source, state, action, priority);
									}
									catch (Exception) {}
								}), priority), job);
		}

		protected abstract IDisposable BuildTimer(TimeSpan dueTime, Action action);

		public IDisposable Schedule<TState>(IScheduler source, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			// A due time already in the past gives a negative delay, which is normalised to an
			// immediate schedule.
			return Schedule(source, state, dueTime - Now, action, priority);
		}

		#region Interface methods

		IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, dueTime, action, DefaultPriority);
		}

		IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, dueTime, action, DefaultPriority);
		}

		IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, action, DefaultPriority);
		}

		#endregion
		#endregion
		#region Parent and Name

		/// <summary>
		/// The root loop has no parent; each PriorityScheduler reports this loop as its parent.
		/// </summary>
		public INamedScheduler Parent
		{
			get { return null; }
		}

		public string Name
		{
			get { return _name; }
		}
		#endregion

		#region InternalSchedule

		/// <summary>
		/// topMostScheduler is not used here; the action receives this loop as its scheduler.
		/// </summary>
		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, action, DefaultPriority);
		}

		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, dueTime, action, DefaultPriority);
		}

		public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, dueTime, action, DefaultPriority);
		}
		#endregion
		#region Disposable
		/// <summary>
		/// Workers notice the flag on their next pass through Run.
		/// </summary>
		public void Dispose()
		{
			lock (_gate)
			{
				_disposed = true;
				WakeUp();
			}
		}
		#endregion
		#region ToString
		public override string ToString()
		{
			return ((INamedScheduler)this).GetFullName();
		}
		#endregion
		#region ScheduledItem
		[DebuggerDisplay("Due={DueTime}, Priority={_priority}, Cancelled={IsCancelled}, Scheduler={_scheduler}")]
		internal abstract class ScheduledItem
		{
			private readonly IScheduler _scheduler;
			public int _priority;
			private readonly SingleAssignmentDisposable _disposable = new SingleAssignmentDisposable();
			/// <summary>
			/// Null when the item was created without profiling, which makes WaitTime zero.
			/// </summary>
			private Stopwatch _waitTime;

			public ScheduledItem(IScheduler scheduler, int priority, bool profile, string callStack)
			{
				_priority = priority;
				_scheduler = scheduler;
				// The wait clock starts at creation, so WaitTime covers the time from Schedule
				// until Run reads it.
				if (profile)
				{
					_waitTime = Stopwatch.StartNew();
					CallStack = callStack;
				}
			}

			public IDisposable Disposable
			{
				get { return _disposable; }
			}

			public bool IsCancelled
			{
				get { return _disposable.IsDisposed; }
			}

			public void Invoke()
			{
				_disposable.Disposable = InvokeCore();
			}

			protected abstract IDisposable InvokeCore();

			public IScheduler Scheduler
			{
				get { return _scheduler; }
			}

			public TimeSpan WaitTime
			{
				get { return _waitTime == null ? TimeSpan.Zero : _waitTime.Elapsed; }
			}

			public string CallStack { get; private set; }
		}

		internal class ScheduledItem<TState> : ScheduledItem
		{
			private readonly Func<IScheduler, TState, IDisposable> _action;
			private readonly TState _state;

			public ScheduledItem(IScheduler scheduler, TState state, Func<IScheduler, TState, IDisposable> action, int priority, bool profile, string callStack)
				: base(scheduler, priority, profile, callStack)
			{
				_state = state;
				_action = action;
			}

			protected override IDisposable InvokeCore()
			{
				return _action(Scheduler, _state);
			}
		}

		/// <summary>
		/// Array-backed binary min-heap (children of i at 2i+1 and 2i+2); callers must serialise
		/// access, which the loop does with _gate.
		/// </summary>
		internal class PriorityQueue<T>
			where T : ScheduledItem
		{
			#region Id
			/// <summary>
			/// Static, so ids keep rising across every heap with the same T.
			/// </summary>
			private static int count = int.MinValue;
			#endregion

			private class IndexedItem
			{
				public T Value;
				public int Id;

				/// <summary>
				/// Orders by priority and then by id, so equal priorities come out in enqueue
				/// order.
				/// </summary>
				public int CompareTo(IndexedItem other)
				{
					var res = Value._priority.CompareTo(other.Value._priority);
					if (res == 0)
					{
						res = Id - other.Id;
					}
					return res;
				}
			}

			private IndexedItem[] _items;
			private int _initialCapacity;
			private int _size;

			public int Count { get { return _size; } }

			public PriorityQueue(int capacity)
			{
				_initialCapacity = capacity;
				_items = new IndexedItem[capacity];
				_size = 0;
			}

			private bool IsHigherPriority(int left, int right)
			{
				return _items[left].CompareTo(_items[right]) < 0;
			}

			/// <summary>
			/// Sift-up: index 5 compares with parent 2, then 0. For index 0, (0 - 1) / 2 truncates
			/// to 0, which equals index and stops the recursion.
			/// </summary>
			private void Percolate(int index)
			{
				if (index >= _size || index < 0)
				{
					return;
				}
				var parent = (index - 1) / 2;
				if (parent < 0 || parent == index)
				{
					return;
				}
				if (IsHigherPriority(index, parent))
				{
					var temp = _items[index];
					_items[index] = _items[parent];
					_items[parent] = temp;
					Percolate(parent);
				}
			}

			private void Heapify()
			{
				Heapify(0);
			}

			/// <summary>
			/// Sift-down: swaps with the higher-priority child until neither child beats the
			/// current node.
			/// </summary>
			private void Heapify(int index)
			{
				if (index >= _size || index < 0)
				{
					return;
				}
				var left = 2 * index + 1;
				var right = 2 * index + 2;
				var first = index;
				if (left < _size && IsHigherPriority(left, first))
				{
					first = left;
				}
				if (right < _size && IsHigherPriority(right, first))
				{
					first = right;
				}
				if (first != index)
				{
					var temp = _items[index];
					_items[index] = _items[first];
					_items[first] = temp;
					Heapify(first);
				}
			}

			public T Peek()
			{
				if (_size == 0)
				{
					throw new InvalidOperationException("Heap is empty.");
				}
				return _items[0].Value;
			}

			/// <summary>
			/// The last element fills the gap and is sifted from the root. The array halves only
			/// above the initial capacity: length 8192 with 2000 items becomes 4096.
			/// </summary>
			private void RemoveAt(int index)
			{
				_items[index] = _items[--_size];
				_items[_size] = null;
				Heapify();
				if (_size > _initialCapacity && _size < _items.Length / 4)
				{
					var tempItems = _items;
					_items = new IndexedItem[_items.Length / 2];
					Array.Copy(tempItems, 0, _items, 0, _size);
				}
			}

			public T Dequeue()
			{
				var value = Peek();
				RemoveAt(0);
				return value;
			}

			/// <summary>
			/// A full array doubles, so the 1025th item grows 1024 to 2048.
			/// </summary>
			public void Enqueue(T item)
			{
				if (_size >= _items.Length)
				{
					var temp = _items;
					_items = new IndexedItem[_items.Length * 2];
					Array.Copy(temp, _items, temp.Length);
				}
				var p = _size++;
				_items[p] = new IndexedItem
					{
						Value = item,
						Id = Interlocked.Increment(ref count),
					};
				Percolate(p);
			}

			/// <summary>
			/// Linear scan using T's default equality; returns false when the item is absent.
			/// </summary>
			public bool Remove(T item)
			{
				for (var i = 0; i < _size; i++)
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
		#region Scheduler
		/// <summary>
		/// Thin view over the parent loop with a fixed priority. Plain Schedule calls hand actions
		/// the parent loop, while InternalSchedule calls hand them topMostScheduler.
		/// </summary>
		private class PriorityScheduler : INamedScheduler
		{
			private readonly PriorityEventLoopSchedulerBeta _parent;
			private readonly int _priority;
			private readonly string _name;

			public PriorityScheduler(PriorityEventLoopSchedulerBeta parent, int priority, string name)
			{
				_parent = parent;
				_priority = priority;
				_name = name;
			}

			public DateTimeOffset Now
			{
				get
				{
					return _parent.Now;
				}
			}

			IDisposable IScheduler.Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
			{
				return _parent.Schedule(state, action, _priority);
			}

			IDisposable IScheduler.Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _parent.Schedule(state, dueTime, action, _priority);
			}

			IDisposable IScheduler.Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _parent.Schedule(state, dueTime, action, _priority);
			}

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

			public override string ToString()
			{
				return this.GetFullName();
			}
		}
		#endregion
		#region SchedulerPeriod
		/// <summary>
		/// Immutable snapshot built by GetAccumulatedUsage for one emitted period.
		/// </summary>
		private class SchedulerPerformancePeriod : ISchedulerPerformancePeriod
		{
			public DateTimeOffset Start { get; private set; }
			public TimeSpan Length { get; private set; }
			public ISchedulerPerformancePeriodUsage[] Usage { get; private set; }

			internal SchedulerPerformancePeriod(DateTimeOffset start, TimeSpan length, ISchedulerPerformancePeriodUsage[] usage)
			{
				Start = start;
				Length = length;
				Usage = usage;
			}
		}
		#endregion
		#region SchedulerUsage

		private class SchedulerPerformancePeriodUsage : ISchedulerPerformancePeriodUsage
		{
			public IScheduler Scheduler { get; internal set; }
			public TimeSpan? Duration { get; internal set; }
			public TimeSpan WaitTime { get; internal set; }
			/// <summary>
			/// Always 0 here.
			/// </summary>
			public ushort ThreadNumber { get { return 0; } }
			public string CallStack { get; internal set; }
			public SchedulerPerformancePeriodStateType State { get; internal set; }
		}
		#endregion
	}
}
