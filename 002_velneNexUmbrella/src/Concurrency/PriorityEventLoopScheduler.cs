using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Represents a mechanism that schedules units of work (e.g. <see cref="Action"/> instances) using an event loop.
	/// An optional priority allow scheduling items on prior higher priority.
	/// Items scheduled with higher priority will be scheduled first, regardless of the due time.
	/// If there is multiple items scheduled with same priority, they will be scheduled by due time.
	/// </summary>
	public abstract class PriorityEventLoopScheduler : IPriorityEventLoopScheduler
	{
		/// <summary>
		/// Used by every IScheduler and InternalSchedule overload. The queue orders by ascending
		/// priority value, so this sorts after any explicit priority below int.MaxValue.
		/// </summary>
		private const int DefaultPriority = int.MaxValue;

		// consumed by the main thread exclusively
		private readonly PriorityQueue<ScheduledItem<int>> _queue;
		/// <summary>
		/// Kept signalled while work may be pending. The loop resets it only under _gate after
		/// finding the queue empty, and Schedule sets it under the same lock, so a wake-up cannot
		/// be lost.
		/// </summary>
		private readonly ManualResetEvent _evt;

		private readonly string _name;

		// Consider it agregated over the whole development ... :|
		private readonly Subject<Exception> _unhandleException = new Subject<Exception>();

		//
		// For Performance diagnostic
		//

		private readonly object _usageGate = new object();
		private readonly List<ISchedulerPerformancePeriodUsage> _usagesAccumulator = new List<ISchedulerPerformancePeriodUsage>();

		/// <summary>
		/// HAS BE PROTECTED UNDER THE _usageGate !
		/// </summary>
		private bool _performanceCalled;

		/// <summary>
		/// NOT PROTECTED UNDER THE GATE !
		/// </summary>
		private volatile bool _usageIsActive;

		/// <summary>
		/// It has to be protected under _usageGate !
		/// </summary>
		private volatile IScheduler _usageCurrentScheduler; 

		/// <summary>
		/// It has to be protected under _usageGate !
		/// </summary>
		private Stopwatch _usageCurrentStart; 

		//
		// Constructors
		//

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name"></param>
		protected PriorityEventLoopScheduler(string name)
		{
			_name = name;

			_evt = new ManualResetEvent(false);

			// When false, the loop keeps waiting on an empty queue instead of calling
			// CleanupThread and exiting.
			ExitIfEmpty = false;

			// We allow 1024 items without increasing the size
			_queue = new PriorityQueue<ScheduledItem<int>>(1024);
		}

		/// <summary>
		/// Stops the dedicated thread when the queue is empty and <see cref="ExitIfEmpty"/> is set.
		/// </summary>
		protected abstract void CleanupThread();

		/// <summary>
		/// Ensures that the dedicated thread(s) running the event loop are started.
		/// </summary>
		protected abstract void EnsureThread();

		/// <summary>
		/// Builds a timer which invokes the action once the due time is elapsed.
		/// </summary>
		protected abstract IDisposable BuildTimer(TimeSpan dueTime, Action action);

		public DateTimeOffset Now
		{
			get { return DateTimeOffset.UtcNow; }
		}

		public INamedScheduler CreatePriorityScheduler(int priority, string name)
		{
			return new PriorityScheduler(this, priority, name);
		}

		public IObservable<Exception> UnhandleExceptions
		{
			get { return _unhandleException; }
		}

		public virtual ushort NumberOfThreads
		{
			get { return 1; }
		}

		/// <summary>
		/// Can be called only once per instance, even after the returned sequence ends. The
		/// sequence is shared with Publish/RefCount, so accounting starts on the first subscription
		/// and stops after the last one goes away.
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

			// Passed by reference to each tick, so every period starts where the previous one
			// ended.
			var currentPeriodStart = DateTimeOffset.Now;

			return Observable
				.Interval(period, workingScheduler)
				.Select(_ => GetAccumulatedUsage(ref currentPeriodStart))
				.DoOnSubscribe(() =>
				{
					lock (_usageGate)
					{
						// A fresh stopwatch here means the first period does not count time from
						// before the subscription.
						_usageCurrentStart = Stopwatch.StartNew();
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
		/// Turns what was accumulated since the last tick into one period. Work still running is
		/// split: its elapsed part is booked as Running and its stopwatch restarts, so the rest
		/// lands in the next period. For example, with a 1 s period, an item that runs 2.5 s gives
		/// 1 s Running, 1 s Running, then 0.5 s Completed.
		/// </summary>
		private ISchedulerPerformancePeriod GetAccumulatedUsage(ref DateTimeOffset periodStart)
		{
			DateTimeOffset start;
			TimeSpan length;
			ISchedulerPerformancePeriodUsage[] usages;

			lock (_usageGate)
			{
				var now = Now;
				start = periodStart;
				length = now - periodStart;

				if (_usageCurrentScheduler != null)
				{
					_usagesAccumulator.Add(new SchedulerPerformancePeriodUsage
					{
						Duration = _usageCurrentStart.Elapsed,
						State = SchedulerPerformancePeriodStateType.Running,
						Scheduler = _usageCurrentScheduler
					});

					_usageCurrentStart = Stopwatch.StartNew();
				}

				usages = _usagesAccumulator.ToArray();
				// Clearing under the gate hands each usage to exactly one period.
				_usagesAccumulator.Clear();

				periodStart = now;
			}

			return new SchedulerPerformancePeriod(start, length, usages);
		}

		/// <summary>
		/// The event loop, to be run on the dedicated thread(s).
		/// </summary>
		protected void Run()
		{
			// Several loops may run this method at once (NumberOfThreads). They share _queue and
			// _evt, but the _usageCurrent fields are not per thread.
			while (true)
			{
				try
				{
					_evt.WaitOne();
				}
				catch (ObjectDisposedException)
				{
					break;
				}

				ScheduledItem<int> item;

				lock (_gate)
				{
					// Checked after the wait, because Dispose sets the event precisely to release
					// a waiting loop.
					if (_disposed)
					{
						break;
					}

					if (_queue.Count == 0)
					{
						// Reset happens under _gate while the queue is known empty. A Schedule
						// that runs after this will set the event again.
						_evt.Reset();

						if (!ExitIfEmpty)
						{
							continue;
						}

						CleanupThread();
						break;
					}

					// Dequeue runs under _gate, but the item is invoked outside it, so work may
					// schedule more work without deadlocking.
					item = _queue.Dequeue();
				}

				// Read without the lock. An item that started before accounting became active is
				// not recorded.
				if (_usageIsActive)
				{
					lock (_usageGate)
					{
						_usageCurrentScheduler = item.Scheduler;
						_usageCurrentStart = Stopwatch.StartNew();
					}
				}

				// Captured before invoking, so an item disposed during its own run is still booked
				// as Completed, not Cancelled.
				var isCancelled = item.IsCancelled;
				try
				{
					if (!isCancelled)
					{
						try
						{
							// Stores the disposable returned by the action into the item, so
							// disposing the item later also disposes whatever the action returned.
							item.Invoke();
						}
						catch (Exception e)
						{
							try
							{
								// Errors from the work are reported and never stop the loop.
								_unhandleException.OnNext(e);
							}
							catch
							{
								// Ignore errors of the subscribers
							}

							if (_usageIsActive)
							{
								lock (_usageGate)
								{
									_usagesAccumulator.Add(new SchedulerPerformancePeriodUsage
									{
										Duration = _usageCurrentStart.Elapsed,
										State = SchedulerPerformancePeriodStateType.Failed,
										Scheduler = _usageCurrentScheduler
									});

									// Cleared so the finally block does not book the same run a second
									// time as Completed.
									_usageCurrentScheduler = null;
								}
							}
						}
					}
				}
				finally
				{
					// Cancelled items still pass through here and are booked with the near-zero
					// time since dequeue.
					if (_usageIsActive && _usageCurrentScheduler != null)
					{
						lock (_usageGate)
						{
							_usagesAccumulator.Add(new SchedulerPerformancePeriodUsage
							{
								Duration = _usageCurrentStart.Elapsed,
								State = isCancelled
									? SchedulerPerformancePeriodStateType.Cancelled
									: SchedulerPerformancePeriodStateType.Completed,
								Scheduler = _usageCurrentScheduler
							});

							_usageCurrentScheduler = null;
						}
					}
				}
			}
		}

		//
		// This represent the actual core functionality here
		//                                 

		/// <summary>
		/// Schedules an action to be executed on a dedicated thread.
		/// </summary>
		/// <typeparam name="TState">The type of the state passed to the scheduled action.</typeparam>
		/// <param name="state">State passed to the action to be executed.</param>
		/// <param name="action">Action to be executed.</param>
		/// <returns>The disposable object used to cancel the scheduled action (best effort).</returns>
		/// <exception cref="ArgumentNullException"><paramref name="action"/> is null.</exception>
		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			return Schedule(this, state, action, priority);
		}


		/// <summary>
		/// Schedules an action to be executed after dueTime on a dedicated thread.
		/// </summary>
		/// <typeparam name="TState">The type of the state passed to the scheduled action.</typeparam>
		/// <param name="state">State passed to the action to be executed.</param>
		/// <param name="action">Action to be executed.</param>
		/// <param name="dueTime">Relative time after which to execute the action.</param>
		/// <returns>The disposable object used to cancel the scheduled action.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="action"/> is null.</exception>
		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			return Schedule(this, state, dueTime, action, priority);
		}

		/// <summary>
		/// Schedules an action to be executed at dueTime on a dedicated thread.
		/// </summary>
		/// <typeparam name="TState">The type of the state passed to the scheduled action.</typeparam>
		/// <param name="state">State passed to the action to be executed.</param>
		/// <param name="action">Action to be executed.</param>
		/// <param name="dueTime">Absolute time at which to execute the action.</param>
		/// <returns>The disposable object used to cancel the scheduled action (best effort).</returns>
		/// <exception cref="ArgumentNullException"><paramref name="action"/> is null.</exception>
		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			if (action == null)
				throw new ArgumentNullException("action");

			// Absolute times become relative to UtcNow. A time in the past normalizes to zero and
			// runs immediately.
			return Schedule(state, dueTime - Now, action, priority);
		}

		private IDisposable Schedule<TState>(IScheduler source, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			if (action == null)
				throw new ArgumentNullException("action");

			return Schedule(source, state, dueTime - Now, action, priority);
		}

		private IDisposable Schedule<TState>(IScheduler source, TState state, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			if (action == null)
				throw new ArgumentNullException("action");

			var item = new ScheduledItem<int, TState>(source, state, action, priority);

			lock (_gate)
			{
				if (_disposed)
				{
					// After Dispose, work is dropped silently; the caller gets a disposable that
					// does nothing.
					return Disposable.Empty;
				}
				_queue.Enqueue(item);

				//
				// It's important to ony flag the event after the enqueue/dequeue operations.
				// Otherwise the dequeue operation could respond before the enqueue happened, thereby
				// missing the release of the semaphore and indefinitely blocking the consuming
				// thread in the wait operation.
				//
				_evt.Set();

				// Called on every enqueue. The task variant starts its runners only the first
				// time.
				EnsureThread();
			}

			return item.Disposable;
		}

		private IDisposable Schedule<TState>(IScheduler source, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action, int priority)
		{
			//
			// This is an absolutely horrendous implementation. CurrentThreadScheduler makes an
			// attempt at ensure some form of order of invocation using a thread-local queue. We
			// really can't do the same since we're a true event loop.
			//
			if (action == null)
				throw new ArgumentNullException("action");

			// Negative spans become zero, so past due times take the immediate path.
			dueTime = Scheduler.Normalize(dueTime);

			if (dueTime == TimeSpan.Zero)
				return Schedule(source, state, action, priority);

			// The item that creates the timer carries no state. The real state and action are
			// captured by the closure.
			var timerState = default(TState);
			var job = new SingleAssignmentDisposable();
			Func<IScheduler, TState, IDisposable> p1;

			p1 = delegate (IScheduler scheduler2, TState state2)
				{
					// I Don't know why p1 needs parameters "scheduler2, state2" and ignore 
					// siblings "scheduler, action", as here it's always the same scheduler and same parameter. So...
					return BuildTimer(dueTime, () =>
					{
						try
						{
							// This will necessarily be scheduled sequenced after the timer is elapsed;
							// it is kept in job, so disposing the returned handle still cancels it.
							job.Disposable = Schedule(source, state, action, priority);
						}
						catch (Exception)
						{
							// Ignore if the item is disposed during its elapsing.
						}
					});
				};

			return new CompositeDisposable(Schedule(timerState, p1, priority), job); // On the event loop, we just schedule the creation of the timer
		}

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

		//
		// This group of method and properties has nothing to do here, but we need to declare them.
		//
		public INamedScheduler Parent
		{
			get { return null; }
		}

		public string Name
		{
			get { return _name; }
		}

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

		//
		// Other
		//
		private readonly object _gate = new object();
		private bool _disposed;
		internal bool ExitIfEmpty { get; set; }

		public void Dispose()
		{
			lock (_gate)
			{
				_disposed = true;
				_evt.Set();
			}

			// The event is closed right after being set. A loop still waiting or about to wait may
			// observe a disposed handle.
			_evt.Dispose();
		}

		public override string ToString()
		{
			return NamedSchedulerExtensions.GetFullName(this);
		}

		private class PriorityScheduler : INamedScheduler, IScheduler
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

			public DateTimeOffset Now
			{
				get { return _parent.Now; }
			}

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
				// The top-most scheduler is passed to the action, so nested schedulers hand their
				// own identity to the work rather than this sub-scheduler.
				return _parent.Schedule((IScheduler)topMostScheduler, state, action, _priority);
			}

			public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _parent.Schedule((IScheduler)topMostScheduler, state, dueTime, action, _priority);
			}

			public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				return _parent.Schedule((IScheduler)topMostScheduler, state, dueTime, action, _priority);
			}

			public override string ToString()
			{
				return NamedSchedulerExtensions.GetFullName(this);
			}
		}

		private class SchedulerPerformancePeriod : ISchedulerPerformancePeriod
		{
			internal SchedulerPerformancePeriod(DateTimeOffset start, TimeSpan length, ISchedulerPerformancePeriodUsage[] usage)
			{
				Start = start;
				Length = length;
				Usage = usage;
			}

			public DateTimeOffset Start { get; private set; }

			public TimeSpan Length { get; private set; }

			public ISchedulerPerformancePeriodUsage[] Usage { get; private set; }
		}

		private class SchedulerPerformancePeriodUsage : ISchedulerPerformancePeriodUsage
		{
			public IScheduler Scheduler { get; internal set; }

			public TimeSpan? Duration { get; internal set; }

			public TimeSpan WaitTime { get; internal set; }

			public string CallStack { get; internal set; }

			public ushort ThreadNumber
			{
				get { return 0; }
			}

			public SchedulerPerformancePeriodStateType State { get; internal set; }
		}

		internal abstract class ScheduledItem<TAbsolute> : IScheduledItem<TAbsolute>, IComparable<ScheduledItem<TAbsolute>>
		{
			protected internal readonly IScheduler Scheduler;
			private readonly IComparer<TAbsolute> _comparer;
			private readonly SingleAssignmentDisposable _disposable = new SingleAssignmentDisposable();

			protected ScheduledItem(IScheduler scheduler, TAbsolute priority, IComparer<TAbsolute> comparer)
			{
				Scheduler = scheduler;
				// The priority is stored as DueTime. Comparison uses it alone, so lower values are
				// dequeued first.
				DueTime = priority;
				_comparer = comparer;
			}

			public TAbsolute DueTime { get; private set; }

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

			public int CompareTo(ScheduledItem<TAbsolute> other)
			{
				return _comparer.Compare(DueTime, other.DueTime);
			}
		}

		[DebuggerDisplay("Due={DueTime}, Priority={_priority}, Cancelled={IsCancelled}, Scheduler={Scheduler}")]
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
				: this(scheduler, state, action, priority, Comparer<TAbsolute>.Default)
			{
			}

			protected override IDisposable InvokeCore()
			{
				return _action(Scheduler, _state);
			}
		}

		internal class PriorityQueue<T> where T : IComparable<T>
		{
			/// <summary>
			/// Static, so the insertion ids are shared by every queue. Interlocked keeps them
			/// unique. Starting at int.MinValue delays the wraparound that would break FIFO
			/// ordering.
			/// </summary>
			private static int _count = int.MinValue;

			private IndexedItem[] _items;
			private int _initialCapacity;
			private int _size;

			public PriorityQueue(int capacity)
			{
				_initialCapacity = capacity;
				_items = new IndexedItem[capacity];
				_size = 0;
			}

			public int Count
			{
				get { return _size; }
			}

			private bool IsHigherPriority(int left, int right)
			{
				return _items[left].CompareTo(_items[right]) < 0;
			}

			private void Percolate(int index)
			{
				if (index >= _size || index < 0)
				{
					return;
				}

				// This is a binary min-heap stored in an array. For index 0, (0-1)/2 truncates to
				// 0, and the parent == index test stops the climb there.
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

			private void RemoveAt(int index)
			{
				_items[index] = _items[--_size];
				_items[_size] = default(IndexedItem);

				// Always sifts down from the root. This is enough for Dequeue, but for Remove at
				// another index the moved element is not sifted at its own position.
				Heapify();

				// Shrinks to half only when the size is both above the initial capacity and under
				// a quarter full. For example, with capacity 1024 grown to 8192, the array drops
				// to 4096 once the size falls below 2048. The array therefore never shrinks below
				// twice the initial capacity.
				if (_size > _initialCapacity && _size < _items.Length / 4)
				{
					var temp = _items;
					_items = new IndexedItem[_items.Length / 2];
					Array.Copy(temp, 0, _items, 0, _size);
				}
			}

			public T Dequeue()
			{
				var result = Peek();
				RemoveAt(0);
				return result;
			}

			public void Enqueue(T item)
			{
				if (_size >= _items.Length)
				{
					var temp = _items;
					_items = new IndexedItem[_items.Length * 2];
					Array.Copy(temp, _items, temp.Length);
				}

				var index = _size++;
				_items[index] = new IndexedItem { Value = item, Id = Interlocked.Increment(ref _count) };
				Percolate(index);
			}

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

			private struct IndexedItem : IComparable<IndexedItem>
			{
				public T Value;
				public int Id;

				public int CompareTo(IndexedItem other)
				{
					var result = Value.CompareTo(other.Value);
					if (result == 0)
					{
						// Ties on priority fall back to insertion order, so equal priorities run
						// first-in first-out.
						result = Id.CompareTo(other.Id);
					}

					return result;
				}
			}
		}
	}
}
