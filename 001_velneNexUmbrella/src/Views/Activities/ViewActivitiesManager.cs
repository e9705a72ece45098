/*
 * Routes activity launch requests to a collection for each activity group. It then folds the
 * instances that the launch displaced and any pending destroy requests into one view update for
 * the caller. Destroy requests made outside a launch collect under a lock. A timer on the
 * background scheduler flushes them through the parent controller's Update. Draining the pending
 * list cancels that timer, so whichever comes first, a launch or the timer, takes the batch.
 * Separately, every stack the layouts manager publishes triggers a cleanup of group instances that
 * are no longer in that stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Views.Activities
{
	internal class ViewActivitiesManager : IDisposable
	{
		/// <summary>
		/// Requests made within this delay after the first pending one are flushed together by a
		/// single Destroy.
		/// </summary>
		public static readonly TimeSpan _batchedDestroyWindowDuration = TimeSpan.FromMilliseconds(150);

		/// <summary>
		/// Holds one collection per activity group, created lazily on the first launch into that
		/// group and kept for the manager's lifetime.
		/// </summary>
		private readonly SynchronizedDictionary<IViewActivitiesGroup, GroupInstanceCollection> _groups = new SynchronizedDictionary<IViewActivitiesGroup, GroupInstanceCollection>();
		private readonly IDisposable _groupRemovalSubscription;
		/// <summary>
		/// Tracks destroy tasks still running so Dispose can cancel them; each task removes its own
		/// entry when it finishes.
		/// </summary>
		private readonly CompositeDisposable _destroying = new CompositeDisposable();
		private readonly ViewActivitiesController _parentController;
		private readonly IActivityLauncher _launcher;
		private readonly IViewModelFactory _factory;
		private readonly IScheduler _backgroundScheduler;

		public ViewActivitiesManager(
			ViewActivitiesController parentController,
			IActivityLauncher launcher,
			IViewModelFactory factory,
			IScheduler backgroundScheduler)
		{
			_parentController = parentController;
			_launcher = launcher;
			_factory = factory;
			_backgroundScheduler = backgroundScheduler;

			// This will take care of finishing activities which have no remaining views
			_groupRemovalSubscription = HandleViewsRemoval();
		}

		public async Task<IViewUpdate> Launch(CancellationToken ct, ViewActivityRequest request)
		{
			var requestedActivity = _parentController.ActivityRegistry.GetActivity(request.Activity);

			var c = _groups.GetOrAdd(requestedActivity.Group, CreateCollection);

			var result = await c.Launch(ct, requestedActivity, request);
			// An aborted launch produces no update, and pending destroys stay queued for the
			// timer.
			if (result == ActivityLaunchResult.Aborted)
            {
				return null;
            }

			var instance = result.Instance;

			// Pending batched destroys are drained here and sent with this update, which also
			// cancels their timer; the launched instance is kept out of the deactivation list.
			var instances = result.ToDeactivate.Safe().Except(instance).Concat(GetInstancesToDestroy()).Distinct().ToArray();
            // Even if the launch outcome is a single result or not, if we have some destroyed instances
            // we return the view update as we need to notify the layout so it updates its stack.
            if (instance == null || instances.Contains(instance))
            {
                // The drained instances are queued again so they are not lost when the launch
                // fails.
                RequestDestroy(instances);
                throw new InvalidOperationException("Failed to start activity '{0}'".InvariantCultureFormat(request.Activity));
            }

            // LinkedInstances may be null, so an empty array is used to keep the update's linked
            // list non-null.
            return new ViewUpdate(instance, result.LinkedInstances ?? new velneNex.Umbrella.Presentation.Activities.ViewActivities.IViewActivity[ 0 ], instances);
		}

		private readonly List<ViewActivityInstance> _delayedDestroyInstances = new List<ViewActivityInstance>();
		private readonly SerialDisposable _delayedDestroy = new SerialDisposable();

		internal void RequestDestroy(ViewActivityInstance[] instances)
		{
            lock (_delayedDestroyInstances)
			{
				_delayedDestroyInstances.AddRangeDistinct(instances.Safe().Trim());

                // Only the first request in a window starts the timer; later requests just join
                // the list until it is drained.
                if (_delayedDestroy.Disposable == null)
                {
                    _delayedDestroy.Disposable = _backgroundScheduler.Schedule(_batchedDestroyWindowDuration, Destroy);
                }
            }
		}

        private ViewActivityInstance[] GetInstancesToDestroy()
        {
            lock (_delayedDestroyInstances)
            {
                // Assigning null disposes the scheduled timer, so when Launch drains first, no
                // redundant Destroy runs.
                _delayedDestroy.Disposable = null;
                var instances = _delayedDestroyInstances.ToArray();
                _delayedDestroyInstances.Clear();

                return instances;
            }
        }

		private void Destroy()
		{
            // Registered before scheduling so that Dispose can cancel a task that has not
            // finished.
            var destroyDisposable = new SingleAssignmentDisposable().DisposeWith(_destroying);
            destroyDisposable.Disposable = _backgroundScheduler.ScheduleTask(async ( ct, _ ) =>
            {
				// The list is drained inside the task, so requests that arrive between the timer
				// firing and this point are included.
				var instances = GetInstancesToDestroy();
                try
                {
                    if (instances.Any())
                    {
						await _parentController.Update(ct, null, null, instances);
                    }
                }
                catch (Exception e)
                {
                    this.Log().Fatal("Failed to deactivate some activities", e);
                }
                finally
                {
                    // CompositeDisposable.Remove also disposes the entry it removes.
                    _destroying.Remove(destroyDisposable);
                }
            });
		}

		private GroupInstanceCollection CreateCollection(IViewActivitiesGroup group)
		{
			return new GroupInstanceCollection(
				group,
				g => new ViewActivitiesGroupInstance(
					_parentController,
					g,
					_launcher,
					_factory,
					_backgroundScheduler
				)
			);
		}

		private IDisposable HandleViewsRemoval()
		{
			return _parentController.LayoutsManager.GetAndObserveStack()
				.SelectMany(async (stack, ct) =>
				{
					await CleanGroups(ct, stack);
					return Unit.Default;
				})
				.Subscribe(_ => { },
					e => this.Log().Error("Views removal subscription failed", e)
				);
		}

		private async Task CleanGroups(CancellationToken ct, ViewActivitiesStack stack)
		{
			// Maps each group definition to the distinct group instances still present in the
			// stack; for example, two live instances a1 and a2 of group A give A → [a1, a2].
			var aliveGroups = stack.GlobalStack
				.Select(activity => activity.Group)
				.Distinct()
				.GroupBy(groupInstance => groupInstance.Group)
				.ToDictionary(g => g.Key, g => g);

			// Collections without instances are skipped, and a collection whose group has no live
			// instance receives null from GetValueOrDefault.
			await Task.WhenAll(_groups.Where(manager => manager.Value.HasInstances).Select(manager => manager.Value.Clean(ct, aliveGroups.GetValueOrDefault(manager.Key))));

            // Visible groups are flagged only after every cleanup has completed.
            stack.GlobalVisibles.ForEach(activity => activity.Group.HasBeenVisible = true);
		}

		public void Dispose()
		{
			// Stops stack cleanup first, then cancels any pending timer and any destroy task still
			// running.
			_groupRemovalSubscription.Dispose();
			_delayedDestroy.Dispose();
			_destroying.Dispose();
		}
	}
}
