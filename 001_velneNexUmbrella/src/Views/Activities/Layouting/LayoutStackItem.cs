using System;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Comparison;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	internal class LayoutStackItem
	{
		private static readonly IComparer<ViewActivityInstance> _activityDepthComparer =
			FuncComparer<ViewActivityInstance>.Create(activity => activity.Depth);

		private readonly IViewActivity[] _additionals;
		private readonly IDictionary<IViewActivity, ViewActivityInstance> _instances = new Dictionary<IViewActivity, ViewActivityInstance>();
		private readonly List<ViewActivityInstance> _stack = new List<ViewActivityInstance>();
		private ViewActivityInstance[] _visibles = new ViewActivityInstance[0];

		public LayoutStackItem(ViewActivityInstance main, IEnumerable<IViewActivity> additionals)
		{
			_additionals = additionals.ToArray();
			Main = main;

			_instances[main.Activity] = main;
			_stack.Add(main); // The main is activable even before its view is layouted (a newer request may hide it first).
		}

		public ViewActivityInstance Main { get; }

		public IEnumerable<ViewActivityInstance> ActiveOrActivable => _stack.Concat(_visibles).Distinct();

		public ViewActivityInstance FindPrevious()
		{
			return _stack.Except(_visibles).FirstOrDefault();
		}

		public ViewActivityInstance FindPrevious(LayoutStackItem current)
		{
			return _visibles.Concat(_stack).Except(current._visibles).FirstOrDefault();
		}

		public ViewActivityInstance Find(Guid id)
		{
			return _instances.Values.Concat(Main).FirstOrDefault(i => i.Id == id);
		}

		public bool? UpdateInstances(ViewActivityInstance mainInstance, ViewActivityInstance[] removedInstances, bool shouldReplaceEquivalentInstances)
		{
			if (removedInstances.Contains(Main))
			{
				// We gonna remove the Main instance of the this layout item, we can abort all the update for it.
				return null;
			}

			int updatedCount;
			if (mainInstance == null || shouldReplaceEquivalentInstances == false)
			{
				// Usual case: We only remove instances from this layout item
				updatedCount = _instances.Remove(kvp => kvp.Value == null || removedInstances.Contains(kvp.Value));
			}
			else
			{
				// We replace instances in this layout item
				updatedCount = _instances.Remove(kvp
					=> kvp.Value == null
					|| removedInstances.Contains(kvp.Value) || (kvp.Value != mainInstance && kvp.Value.IsEquivalentTo(mainInstance)));

				if (updatedCount > 0)
				{
					// Replace the instance itself in the list
					_stack.Replace(a => a.IsEquivalentTo(mainInstance), mainInstance);
				}

				if (_additionals.Contains(mainInstance.Activity))
				{
					_instances[mainInstance.Activity] = mainInstance; // Add or update the instance
				}
			}

			return updatedCount > 0;
		}

		public ViewActivityInstance[] GetAdditionals(ViewActivityInstance main)
		{
			// Make sure that the specified main we ask additionals for is real main for this layout
			if (!_instances.Values.Contains(main))
			{
				this.Log().Error("Impossible to retrieve additional ViewActivityInstances when the requested main ViewActivityInstance is not part of the LayoutStackItem.");
				return new ViewActivityInstance[0];
			}

			var missingAdditionals = _additionals
				.Concat(Main.Activity)
				.Except(main.Activity);

			foreach (var activity in missingAdditionals)
			{
				var instance = _instances.GetValueOrDefault(activity);
				if (instance == null)
				{
					instance = Main.Group.FindInstance(activity);
					if (instance != null)
					{
						_instances[activity] = instance;
					}
				}
			}

			return _instances
				.Values
				.Trim()
				.Except(main)
				.ToArray();
		}

		public void Update(ViewActivityInstance primaryActivity, ViewActivityInstance[] visibleActivities)
		{
			_visibles = visibleActivities;

			var index = _stack.IndexOf(primaryActivity);

			if (index >= 0)
			{
				_stack.RemoveAllAt(index + 1); // Remove all items after specified one
			}
			else
			{
				_stack.Add(primaryActivity);
				_stack.Sort(_activityDepthComparer);
			}
		}
	}
}
