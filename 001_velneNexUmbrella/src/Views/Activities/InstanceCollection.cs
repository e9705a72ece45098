/*
 * Holds the instances of one activity in a locked list and creates new ones through the supplied
 * factory when a mode is given and no instance is found. Remove leaves null slots instead of
 * shrinking the list, Restore puts removed instances back at the front, and Clear empties the list
 * and returns what it held.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Views.Activities
{
	internal class InstanceCollection
	{
		private readonly Func<InstanceActivationMode, ViewActivityInstance> _factory;
		private readonly List<ViewActivityInstance> _instances = new List<ViewActivityInstance>();

		public InstanceCollection(Func<InstanceActivationMode, ViewActivityInstance> factory)
		{
			_factory = factory;
		}

		public IEnumerable<ViewActivityInstance> Items(InstanceActivationMode? activationMode = null)
		{
			// Walks by index and takes the lock only for each step, so the list may change between
			// yields; null slots left by Remove are skipped.
			var i = 0;
			do
			{
				ViewActivityInstance instance;
				lock (_instances)
				{
					do
					{
						instance = _instances.ElementAtOrDefault(i++);
					} while (instance == null && i <= _instances.Count);

					// Past the end with a mode, a fresh instance is appended and yielded; for
					// example, with one stored instance and a mode, the second item yielded is
					// new.
					if (activationMode != null && instance == null)
					{
						instance = _factory(activationMode.Value);
						_instances.Add(instance);
					}
				}

				if (instance != null)
				{
					yield return instance;
				}
			} while (i <= _instances.Count);
		}

		public ViewActivityInstance FindMostRecent(InstanceActivationMode? activationMode = null)
		{
			lock(_instances)
			{
				var instance = _instances
					.Trim()
					.OrderBy(i => i.ViewId)
					.LastOrDefault();

				// The most recent is the one with the highest ViewId; one is created only if a
				// mode is given.
				if(activationMode != null && instance == null)
				{
					instance = _factory(activationMode.Value);
					_instances.Add(instance);
				}

				return instance;
			}
		}

		public IEnumerable<ViewActivityInstance> Remove(IEnumerable<IViewActivityInstance> instances)
		{
			var removed = new List<ViewActivityInstance>(); 

			lock (_instances)
			{
				foreach (ViewActivityInstance instance in instances)
				{
					var i = _instances.IndexOf(instance);
					if (i >= 0)
					{
						removed.Add(_instances[i]);
						// Nulling the slot instead of removing it keeps indexes stable for an
						// Items enumeration in progress.
						_instances[i] = null;
					}
				}
			}

			return removed;
		}

		/// <summary>
		/// If the original removal fails (because of a cancellation,...), it should be restored.
		/// </summary>
		/// <param name="instances">The instances.</param>
		public void Restore(IEnumerable<ViewActivityInstance> instances)
		{
			lock (_instances)
			{
				_instances.InsertRange(0, instances);
			}
		}

		/// <summary>
		/// Removes all items.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ViewActivityInstance> Clear()
		{
			ViewActivityInstance[] items;
			lock (_instances)
			{
				// The snapshot may include null slots left by Remove.
				items = _instances.ToArray();
				_instances.Clear();
			}

			return items;
		}
	}
}
