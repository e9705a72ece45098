/*
 * Hands out one priority scheduler per context value, all built on one shared root event-loop
 * scheduler. For a new context, Get computes a base priority with the supplied factory and caches
 * an InternalPriorityScheduler. That scheduler creates one named scheduler per SchedulingPriority
 * on first request, by asking the root for a scheduler at the base priority plus the level's
 * offset. An optional decorator factory wraps each created scheduler once. The plain IScheduler
 * members of a context scheduler all go to its Normal level.
 */
#region Header

#endregion

namespace velneNex.Umbrella.Concurrency
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Concurrency;

    /// <summary>
    /// This class manage scheduling based on Priority
    /// </summary>
    /// <typeparam name="T">The tyep of context to generate portion of Priority.</typeparam>
    public class BackgroundSchedulerProvider<T> : IBackgroundSchedulerProvider<T>
    {
        private readonly IPriorityEventLoopScheduler _rootScheduler;
        /// <summary>
        /// Keyed by context with T's default equality; entries are never removed, so each distinct
        /// context keeps its scheduler for the lifetime of the provider.
        /// </summary>
        private readonly Dictionary<T, IPriorityScheduler> _schedulersCache = new Dictionary<T, IPriorityScheduler>();
        private readonly Func<T, byte> _basePriorityFactory;
        /// <summary>
        /// May be null, in which case schedulers from the root are used undecorated.
        /// </summary>
        private readonly Func<INamedScheduler, INamedScheduler> _schedulerDecoratorFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundSchedulerProvider{T}"/> class.
        /// </summary>
        /// <param name="rootScheduler">The root scheduler.</param>
        /// <param name="basePriorityFactory">The base priority factory.</param>
        /// <param name="schedulerDecoratorFactory">The scheduler decorator factory.</param>
        public BackgroundSchedulerProvider(
            IPriorityEventLoopScheduler rootScheduler, 
            Func<T, byte> basePriorityFactory,
            Func<INamedScheduler, INamedScheduler> schedulerDecoratorFactory)
        {
            this._rootScheduler = rootScheduler;
            this._basePriorityFactory = basePriorityFactory;
            _schedulerDecoratorFactory = schedulerDecoratorFactory;
        }

        /// <summary>
        /// Gets the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="name">The name.</param>
        /// <returns>IPriorityScheduler.</returns>
        public IPriorityScheduler Get(T context, string name)
        {
            // Returns the cached scheduler for a context seen before and ignores the name
            // argument, so the first name given for a context is the one kept.
            if(_schedulersCache.ContainsKey(context))
            {
                return _schedulersCache[context];
            }
            // The base priority factory runs once per context, when that context's scheduler is
            // first created.
            var basePriority = _basePriorityFactory(context);
            return (_schedulersCache[context] = new InternalPriorityScheduler(_rootScheduler, basePriority, _schedulerDecoratorFactory, name));
        }

        private class InternalPriorityScheduler : IPriorityScheduler
        {
            private readonly IPriorityEventLoopScheduler _rootScheduler;
            private readonly byte _basePriority;
            private readonly Func<INamedScheduler, INamedScheduler> _schedulerDecoratorFactory;
            private readonly string _name;

            /// <summary>
            /// Filled lazily by GetForPriority, with one scheduler per priority level requested.
            /// </summary>
            private readonly Dictionary<SchedulingPriority, INamedScheduler> _schedulers =
                new Dictionary<SchedulingPriority, INamedScheduler>(5);

            public InternalPriorityScheduler(
                IPriorityEventLoopScheduler rootScheduler, 
                byte basePriority,
                Func<INamedScheduler, INamedScheduler> schedulerDecoratorFactory,
                string name)
            {
                _rootScheduler = rootScheduler;
                _basePriority = basePriority;
                _schedulerDecoratorFactory = schedulerDecoratorFactory;
                _name = name;
            }

            public INamedScheduler GetForPriority(SchedulingPriority priority, string name)
            {
                // A cached level keeps the name it was created with; later names for the same
                // priority are ignored.
                if(_schedulers.ContainsKey(priority))
                {
                    return _schedulers[priority];
                }

                // The enum value is cast to sbyte and then to byte before it is added to the base
                // priority, and the sum is an int; a level value of 2 with a base of 10 asks the
                // root for priority 12.
                var actualPriority = (byte)(sbyte) priority + _basePriority;
                // The scheduler name joins this context's name and the level name with a dot, so
                // "Sync" and "NormalPriority" give "Sync.NormalPriority".
                var scheduler = _rootScheduler.CreatePriorityScheduler(actualPriority, _name + "." + name);
                if(_schedulerDecoratorFactory != null)
                {
                    scheduler = _schedulerDecoratorFactory(scheduler);
                }
                // The decorated scheduler is cached rather than the raw one, so the decorator
                // factory runs at most once per level.
                return (_schedulers[priority] = scheduler);
            }


            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            {
                // All IScheduler calls on the context scheduler go to its Normal level, which is
                // created on first use.
                return this.Normal().Schedule(state, action);
            }


            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return this.Normal().Schedule(state, dueTime, action);
            }

            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return this.Normal().Schedule(state, dueTime, action);
            }

            public DateTimeOffset Now
            {
                get { return this.Normal().Now; }
            }


            /// <summary>
            /// Reports the shared root as parent, not the per-level scheduler the work actually
            /// runs on.
            /// </summary>
            public INamedScheduler Parent
            {
                get { return _rootScheduler; }
            }

            public string Name
            {
                get { return _name; }
            }

            IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
            {
                // The topmost scheduler is passed unchanged to the Normal level.
                return this.Normal().InternalSchedule(topMostScheduler, state, action);
            }

            IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return this.Normal().InternalSchedule(topMostScheduler, state, dueTime, action);
            }

            IDisposable INamedScheduler.InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return this.Normal().InternalSchedule(topMostScheduler, state, dueTime, action);
            }

            public override string ToString()
            {
                return this.GetFullName();
            }
        }
    }
}
