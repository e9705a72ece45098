/*
 * Diagnostic view models that expose the state of a view pool as observable properties. The root
 * model casts the registered IViewProvider to SelfLearningPredictiveViewPool and maps each emitted
 * set of windows to new child view models. Each window model re-emits its window and rebuilds its
 * pool models whenever the window's state changes. Each pool model re-emits its pool when the
 * pool's state changes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Reactive;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Views.Activities.ViewPooling;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Activities.Common.Diagnostics
{
	public class SelfLearningPredictiveViewPoolViewModel : ViewModelBase
	{
		public SelfLearningPredictiveViewPoolViewModel()
		{
			Build(
				vmb => vmb.Properties(pb => pb
					.Attach("ViewProvider", () => ServiceLocator.GetInstance<IViewProvider>())
					.Attach("Windows", GetAndObserveWindows)
				)
			);
		}

		private IObservable<WindowViewModel[]> GetAndObserveWindows()
		{
			var viewProvider = ServiceLocator.GetInstance<IViewProvider>();
			// Throws InvalidCastException when the registered view provider is not this pool type.
			var slp = (SelfLearningPredictiveViewPool)viewProvider;

			// Every emission of windows creates a fresh array of item view models, one per window.
			return from windows in slp.GetAndObserveWindows()
				   select (from window in windows select this.CreateItemViewModel(() => new WindowViewModel(window))).ToArray();
		}

		public class WindowViewModel : ViewModelBase
		{
			/// <summary>
			/// Stored as object and cast back to WindowViewPoolsManager on each use, so a window of
			/// another type fails with InvalidCastException when first observed.
			/// </summary>
			private readonly object _window;

			public WindowViewModel(object window)
			{
				_window = window;

				Build(
					vmb => vmb.Properties(pb => pb
						.Attach("Window", GetAndObserveWindow)
						.Attach("Pools", GetAndObservePools)
					)
				);
			}

			IObservable<Unit> ObserveChanged()
			{
				var window = (WindowViewPoolsManager)_window;

				return window.ObserveStateChanged();
			}

			private IEnumerable<ActivityViewPool> GetPools()
			{
				var window = (WindowViewPoolsManager)_window;

				return window.Pools;
			}

			private IObservable<object> GetAndObserveWindow()
			{
				// The change stream is prefixed through StartWithUnit on Schedulers.Default, and
				// every element maps to the same _window, so subscribers get the window object
				// again at each state change.
				return from _ in ObserveChanged().StartWithUnit(Schedulers.Default)
					   select _window;
			}

			private IObservable<PoolViewModel[]> GetAndObservePools()
			{
				// Pool view models are rebuilt from the window's current Pools each time the
				// window emits.
				return from _ in GetAndObserveWindow()
					   select (from pool in GetPools() select this.CreateItemViewModel(() => new PoolViewModel(pool))).ToArray();
			}
		}

		public class PoolViewModel : ViewModelBase
		{
			private readonly object _pool;

			public PoolViewModel(object pool)
			{
				_pool = pool;

				Build(
					vmb => vmb.Properties(pb => pb
						.Attach("Pool", GetAndObservePool)
					)
				);
			}

			IObservable<Unit> ObserveChanged()
			{
				var pool = (ActivityViewPool)_pool;

				return pool.ObserveStateChanged();
			}

			private IObservable<object> GetAndObservePool()
			{
				return from _ in ObserveChanged().StartWithUnit(Schedulers.Default)
					   select _pool;
			}
		}
	}
}
