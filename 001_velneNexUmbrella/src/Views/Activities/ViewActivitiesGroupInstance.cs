using velneNex.Umbrella.Presentation.Light;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Threading;
using velneNex.Umbrella.Views.Activities.Layouting;
using velneNex.Umbrella.Collections;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Diagnostics;
using velneNex.Umbrella.Equality;

namespace velneNex.Umbrella.Views.Activities
{
	internal class ViewActivitiesGroupInstance : IViewActivitiesGroupInstance
	{
		private static readonly IEqualityComparer<IViewActivity> _activityComparer = FuncEqualityComparer<IViewActivity>.Create(a => a.Name, StringComparer.OrdinalIgnoreCase);

		private readonly Guid _id = Guid.NewGuid();

		public IViewActivitiesGroup Group { get; }
		public ICompletion Completion => _completion;

		private readonly Completion _completion;

		private readonly ViewActivitiesController _parentController;
		private readonly IActivityLauncher _launcher;
		private readonly IViewModelFactory _factory;
		private readonly IScheduler _backgroundScheduler;

		private readonly Threading.AsyncLock _launchGate = new Threading.AsyncLock();
		private readonly SynchronizedDictionary<string, InstanceCollection> _instanceCollections = new SynchronizedDictionary<string, InstanceCollection>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<ViewActivityInstance, IDisposable> _activeInstances = new Dictionary<ViewActivityInstance, IDisposable>();

		public ViewActivitiesGroupInstance(ViewActivitiesController parentController, IViewActivitiesGroup group, IActivityLauncher launcher, IViewModelFactory factory, IScheduler backgroundScheduler)
		{
			Group = group;

			_parentController = parentController;
			_launcher = launcher;
			_factory = factory;
			_backgroundScheduler = backgroundScheduler;

			_completion = new Completion(_backgroundScheduler);
		}

		internal bool HasBeenVisible { get; set; }

		internal bool IsDestroyable { get { lock (_activeInstances) { return HasBeenVisible && _activeInstances.None(); } } }

		/// <summary>
		/// Finds the most recent instance of the given activity in this group (creates one if none exists)
		/// </summary>
		/// <param name="activity">The activity</param>
		/// <returns>The instance, or null if the group is finished</returns>
		public ViewActivityInstance FindInstance(IViewActivity activity)
		{
			if (Completion.IsFinished)
			{
				return null;
			}

			return GetOrCreateCollection(activity.Name).FindMostRecent(InstanceActivationMode.View);
		}

		/// <summary>
		/// Try to launch the view activity
		/// </summary>
		/// <param name="ct">A cancellation token used to abort the launch</param>
		/// <param name="infos">Informations about the activitiy to launch</param>
		/// <param name="request">Details of the request comming from the navigation service</param>
		/// <returns>The instance that has been launched</returns>
		/// <remarks>
		/// The Multiplicity is validated by the 'parent' Group
		/// </remarks>
		public async Task<ActivityLaunchResult> TryLaunch(CancellationToken ct, ViewActivityInfos infos, ViewActivityRequest request)
		{
			if (_completion.IsFinished)
			{
				return new ActivityLaunchResult(null, null, RemoveAllInstances());
			}

			using (await _launchGate.LockAsync(ct))
			{
				if (_completion.IsFinished)
				{
					return new ActivityLaunchResult(null, null, RemoveAllInstances());
				}

				var collection = GetOrCreateCollection(infos.Activity.Name);
				var removedInstances = new List<ViewActivityInstance>();

				try
				{
					var instances = collection.Items(InstanceActivationMode.Requested); // It will instantiate a new one as we always ask with a mode;
					foreach (var instance in instances)
					{
						var startResult = await instance.TryStart(ct, request.Parameters);
						if (startResult == ViewActivityStartingResult.Aborted)
						{
							// May happen when the instance is a new one, or the reusing one is the one which is currently active and which has been aborted.
							return ActivityLaunchResult.Aborted;
						}

						var result = await Group.ValidateInstance(ct, request, instance, startResult.ToLaunchMode(), _instanceCollections.Values.SelectMany(c => c.Items()));

						if (startResult == ViewActivityStartingResult.Successful || result.Validity == InstanceValidity.Valid)
						{
							if (result.Validity != InstanceValidity.Valid)
							{
								this.Log().Error("The group consider the instance as invalid, but it is a new one. Controller will continue with this instance.");
							}

							removedInstances.AddRange(RemoveInstances(result.InvalidInstances.Safe().Trim().ToArray()));

							var linkedActivities = result.LinkedActivities.Safe()
								.Distinct(_activityComparer)
								.Except(_activityComparer, infos.Activity) // It may contain the activity which is actually being launched, we must remove it
								.ToArray();

							Started(instance);

							instance.ViewId.LastRequestedTime = _backgroundScheduler.Now;

							return new ActivityLaunchResult(instance, linkedActivities, removedInstances.ToArray());
						}
						else if (result.Validity == InstanceValidity.InvalidActivityInstance)
						{
							// This activity will be launched as a new instance (created by the collection)
							// We remove this one from the history
							if (infos.Activity.Multiplicity == ActivityMultiplicity.Single)
							{
								removedInstances.AddRange(RemoveInstances(instance));
							}
						}
						else if (result.Validity == InstanceValidity.InvalidGroupInstance)
						{
							// The whole group should be removed
							// As we already removed the defunct instances from the collection,
							// we just have to return this information (with the removed instances) to our caller.
							return new ActivityLaunchResult(null, null, removedInstances.ToArray());
						}
						else
						{
							throw new InvalidOperationException("Unknown state");
						}
					}
					throw new InvalidOperationException("Invalid state (the new instance was not accpeted by the group ???)");
				}
				catch
				{
					removedInstances
						.GroupBy(instance => instance.Activity)
						.ForEach(group => _instanceCollections[group.Key.Name].Restore(group));
					throw;
				}
			}
		}

		/// <summary>
		/// Creates the Instance collection for the given activity name
		/// </summary>
		/// <param name="activityName">The name of the activity</param>
		/// <returns>The Instance collection</returns>
		private InstanceCollection GetOrCreateCollection(string activityName)
		{
			return _instanceCollections.GetOrAdd(activityName, name =>
			{
				var activity = _parentController.ActivityRegistry.GetActivity(name);
				var layout = _parentController.LayoutRegistry.GetLayoutView(name);

				return new InstanceCollection(mode => new ViewActivityInstance(_parentController, this, activity, layout, mode, _launcher, _factory, _backgroundScheduler));
			});
		}

		/// <summary>
		/// Remove all the instances currently registered.
		/// </summary>
		/// <returns>The instances which has been removed.</returns>
		private ViewActivityInstance[] RemoveAllInstances()
		{
			return _instanceCollections
				.Values
				.SelectMany(collection => collection.Clear())
				.ToArray();
		}

		/// <summary>
		/// Removes the specified instances from our history
		/// </summary>
		/// <param name="toRemove">The instances to remove</param>
		/// <returns>The instances which have been removed</returns>
		private ViewActivityInstance[] RemoveInstances(params IViewActivityInstance[] toRemove)
		{
			return toRemove
				.GroupBy(instance => instance.Activity)
				.SelectMany(group => _instanceCollections.TryGetValue(group.Key.Name, out var collection) ? collection.Remove(group) : Enumerable.Empty<ViewActivityInstance>())
				.ToArray();
		}

		/// <summary>
		/// Notify that the activity is now the visible one.
		/// </summary>
		/// <param name="activity">The visible activity.</param>
		public void Started(ViewActivityInstance activity)
		{
			lock (_activeInstances)
			{
				_activeInstances.FindOrCreate(activity, () => Disposable.Empty);
			}
		}

		/// <summary>
		/// Notify that the activity paused (which mean, not the visible one anymore)
		/// </summary>
		/// <param name="activity">The activity.</param>
		public void Pause(ViewActivityInstance activity)
		{
			lock (_activeInstances)
			{
				var disposable = _activeInstances.GetValueOrDefaultAndRemove(activity);
				if (disposable == null)
				{
					return;
				}

				disposable.Dispose();
			}
		}

		/// <summary>
		/// Notify that the activity has been stop (if it's the last one, the group will complete).
		/// </summary>
		/// <param name="ct"></param>
		/// <param name="activity">The stopped activity</param>
		/// <param name="force">
		/// Forces the stop of the group when the stopped activity was its last instance.
		/// </param>
		/// <remarks>
		/// The graphical element has been detached
		/// </remarks>
		public async Task Stop(CancellationToken ct, ViewActivityInstance activity, bool force = false)
		{
			if (_completion.IsFinished)
			{
				return;
			}

			var doStop = false;
			lock (_activeInstances)
			{
				_activeInstances
					.GetValueOrDefaultAndRemove(activity)
					?.Dispose();

				doStop = _instanceCollections.Values.SelectMany(collection => collection.Items()).All(instance => instance == activity);
			}

			if (doStop)
			{
				// We are stopping the group, stopping all instances of this group.
				await _completion.Stop(ct, force);
				_parentController.ActivitiesManager.RequestDestroy(RemoveAllInstances());
			}
			else
			{
				_parentController.ActivitiesManager.RequestDestroy(RemoveInstances(activity));
			}
		}

		/// <summary>
		/// Notify the group that its completion has been detected
		/// </summary>
		/// <param name="ct">The cancellation token.</param>
		/// <param name="returnValue">The return value.</param>
		/// <returns></returns>
		public async Task Complete(CancellationToken ct, object returnValue = null)
		{
			if (_completion.IsFinished)
			{
				return;
			}

			await _completion.Complete(ct, returnValue);
			_parentController.ActivitiesManager.RequestDestroy(RemoveAllInstances());
		}

		/// <summary>
		/// Asks the group to abort
		/// </summary>
		/// <param name="ct">The cancellation token.</param>
		/// <returns></returns>
		/// <remarks>
		/// This will try to navigate back to the first visible activity of the group
		/// </remarks>
		public Task Abort(CancellationToken ct)
			=> Abort(ct, false);

		/// <summary>
		/// Aborts the group.
		/// </summary>
		/// <param name="ct">The cancellation token.</param>
		/// <param name="force">if set to <c>true</c> [force].</param>
		/// <returns></returns>
		public async Task Abort(CancellationToken ct, bool force)
		{
			if (_completion.IsFinished)
			{
				return;
			}

			await _completion.Stop(ct, force);
			_parentController.ActivitiesManager.RequestDestroy(RemoveAllInstances());
		}

		/// <summary>
		/// Requests the group to destroy (which is different than abort).
		/// </summary>
		/// <param name="ct">The cancellation token.</param>
		/// <returns></returns>
		/// <remarks>
		/// This will happen when the last graphical element which is attached to a group has been removed from the view.
		/// </remarks>
		public async Task Destroy(CancellationToken ct)
		{
			try
			{
				await _completion.Stop(ct, true);
			}
			catch (Exception e)
			{
				this.Log().Error("-- SILENT ERROR --\r\nFailed to abort group '{0}' which was removed from the view.", e);
			}
			_parentController.ActivitiesManager.RequestDestroy(RemoveAllInstances());
		}
	}
}
