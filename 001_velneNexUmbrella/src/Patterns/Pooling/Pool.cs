/*
 * Keeps idle instances of T in a queue and makes new ones through a factory that is given the
 * implementation type. Total counts instances created and not dropped, and Available counts idle
 * ones, so Total minus Available is how many are checked out. Per-type settings from
 * InstancePooling override the constructor's preload count and can turn recycling off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows;
using velneNex.Umbrella.Collections;
using Windows.UI.Core;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Patterns.Pooling
{
	public class Pool<T> where T : class
	{
		private readonly Queue<T> _pool = new Queue<T>();
		private readonly Func<Type, T> _factory;
		private readonly int _preloadableInstancesCount;
		private int _total;

		public Pool(Func<Type, T> factory, Type implementationType = null, int preloadableInstancesCount = 1)
		{
			_factory = factory;
			_preloadableInstancesCount = preloadableInstancesCount;
			Type = implementationType ?? typeof (T);
		}

		public Type Type { get; }

		public bool IsRecyclingEnabled
		{
			get { return InstancePooling.IsRecyclable(Type).GetValueOrDefault(true); }
		}

		public bool IsPreloadingEnabled
		{
			get { return InstancePooling.GetPreloadableInstancesCount(Type).GetValueOrDefault(_preloadableInstancesCount) > 0; }
		}

		public bool CanPreload
		{
			// Preloading stops once Total reaches the count: with the default of 1 and nothing
			// created, one PreloadInstance call fills the pool and the next does nothing.
			get { return InstancePooling.GetPreloadableInstancesCount(Type).GetValueOrDefault(_preloadableInstancesCount) > Total; }
		}

		public int Total
		{
			get { return _total; }
		}

		public int Available
		{
			get { return _pool.Count; }
		}

		public int MaxInUse { get; private set; }

		public virtual void PreloadInstance()
		{
			if (CanPreload)
			{
				_pool.Enqueue(CreateInstance());
			}
		}

		public virtual T GetOrCreateInstance()
		{
			var instance = _pool.DequeueOrDefault();
			if (instance == null)
			{
				instance = CreateInstance();
			}
			// This is measured after the take: with Total 3 and one instance left idle, two are in
			// use.
			MaxInUse = Math.Max(MaxInUse, Total - Available);
			return instance;
		}

		public virtual void ReleaseInstance(T instance)
		{
			if (IsRecyclingEnabled)
			{
				_pool.Enqueue(instance);
			}
			else
			{
				// A released instance that is not queued is forgotten, so it leaves the Total
				// count.
				Interlocked.Decrement(ref _total);
			}
		}

		private T CreateInstance()
		{
			var instance = _factory(Type);
			Interlocked.Increment(ref _total);
			return instance;
		}
	}
}
