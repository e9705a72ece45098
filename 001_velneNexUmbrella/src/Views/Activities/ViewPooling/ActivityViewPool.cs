using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Patterns.Pooling;
using velneNex.Umbrella.Extensions;
using Android.Views;

namespace velneNex.Umbrella.Views.Activities.ViewPooling
{
	class ActivityViewPool : Pool<View>
	{
		private readonly Dictionary<string, ulong> _reachedActivities = new Dictionary<string, ulong>(StringComparer.OrdinalIgnoreCase);
		private readonly Subject<Unit> _diagnostics_stateChanged = new Subject<Unit>();

		public ActivityViewPool(string activity, Type view, Func<Type, View> factory, int preloadableInstance = 1)
			: base(factory, view, preloadableInstance)
		{
			Activity = activity;
		}

		/// <summary>
		/// Gets the name of the activity which can use that pool
		/// </summary>
		public string Activity { get; }

		/// <summary>
		/// Get an observable which is triggered each time the state of the pool has changed. 
		/// If you use it, it's your job to dispose it when you don't need it anymore.
		/// </summary>
		/// <remarks>
		/// This API is supposed to be used for debugging only, it won't be there by default.
		/// </remarks>
		public IObservable<Unit> ObserveStateChanged()
		{
			return _diagnostics_stateChanged.ObserveOn(Schedulers.Default);
		}

		internal void NotifyActivityStarted(string name)
		{
			_reachedActivities[name] = _reachedActivities.GetValueOrDefault(name) + 1;
			_diagnostics_stateChanged.OnNext();
		}

		internal IDictionary<string, ulong> GetReachedActivities(IDictionary<string, ulong> original = null)
		{
			return (original ?? Enumerable.Empty<KeyValuePair<string, ulong>>())
				.Concat(_reachedActivities)
				.GroupBy(kvp => kvp.Key, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(
					group => group.Key,
					group => group.Aggregate(0ul, (total, kvp) => total + kvp.Value));
		}

		public override void PreloadInstance()
		{
			base.PreloadInstance();
			_diagnostics_stateChanged.OnNext();
		}

		public override View GetOrCreateInstance()
		{
			var view = base.GetOrCreateInstance();
			_diagnostics_stateChanged.OnNext();
			return view;
		}

		public override void ReleaseInstance(View instance)
		{
			base.ReleaseInstance(instance);
			_diagnostics_stateChanged.OnNext();
		}
	}
}
