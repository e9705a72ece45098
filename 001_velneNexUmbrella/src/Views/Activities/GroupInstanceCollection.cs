using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities
{
	/// <summary>
	/// The instances of a group of view activities.
	/// </summary>
	internal class GroupInstanceCollection
	{
		private readonly List<ViewActivitiesGroupInstance> _instances = new List<ViewActivitiesGroupInstance>();
		private readonly IViewActivitiesGroup _group;
		private readonly Func<IViewActivitiesGroup, ViewActivitiesGroupInstance> _factory;

		public GroupInstanceCollection(IViewActivitiesGroup group, Func<IViewActivitiesGroup, ViewActivitiesGroupInstance> factory)
		{
			_group = group;
			_factory = factory;
		}

		public bool HasInstances
		{
			get
			{
				lock (_instances)
				{
					return _instances.Count > 0;
				}
			}
		}

		/// <summary>
		/// Launches the activity in the live instance of the group (a new one if there is none, or if the launch gave no instance).
		/// </summary>
		public async Task<ActivityLaunchResult> Launch(CancellationToken ct, ViewActivityInfos infos, ViewActivityRequest request)
		{
			var groupInstance = GetOrCreate(false);
			var result = await groupInstance.TryLaunch(ct, infos, request);
			if (result != ActivityLaunchResult.Aborted && result.Instance == null)
			{
				var retry = await GetOrCreate(true).TryLaunch(ct, infos, request);
				return retry.Instance == null
					? retry
					: new ActivityLaunchResult(retry.Instance, retry.LinkedInstances, result.ToDeactivate.Safe().Concat(retry.ToDeactivate.Safe()).ToArray());
			}

			return result;
		}

		/// <summary>
		/// Destroys the instances of the group which are not alive anymore.
		/// </summary>
		public async Task Clean(CancellationToken ct, IEnumerable<ViewActivitiesGroupInstance> alive)
		{
			ViewActivitiesGroupInstance[] dead;
			lock (_instances)
			{
				dead = _instances.Where(instance => instance.IsDestroyable && !(alive?.Contains(instance) ?? false)).ToArray();
				_instances.RemoveAll(dead.Contains);
			}

			await Task.WhenAll(dead.Select(instance => instance.Destroy(ct)));
		}

		private ViewActivitiesGroupInstance GetOrCreate(bool forceNew)
		{
			lock (_instances)
			{
				// GroupMultiplicity.Single: a single live instance of the group
				var instance = forceNew ? null : _instances.LastOrDefault(i => !i.Completion.IsFinished);
				if (instance == null)
				{
					instance = _factory(_group);
					_instances.Add(instance);
				}

				return instance;
			}
		}
	}
}
