/*
 * Holds an immutable snapshot of the global activity stack and of the visible and active
 * instances. The window-scoped views are derived from a default window. Equality compares all
 * three arrays element by element, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Activities
{
	public class ViewActivitiesStack : IViewActivityStack
	{
		/// <summary>
		/// All three arrays are empty and DefaultWindow is null.
		/// </summary>
		public static ViewActivitiesStack Empty { get; } = new ViewActivitiesStack(null, null, null);

		internal ViewActivitiesStack(
			ViewActivityInstance[] stack,
			ViewActivityInstance[] visibles,
			ViewActivityInstance[] actives,
			int? defaultWindow = null)
		{
			// Null arrays become empty so that callers can enumerate them without checks.
			GlobalStack = stack ?? new ViewActivityInstance[0];
			GlobalVisibles = visibles ?? new ViewActivityInstance[0];
			GlobalActives = actives ?? new ViewActivityInstance[0];

			// Without an explicit window, the window of the first stack entry is used; the result
			// is null when the stack is null or empty.
			DefaultWindow = defaultWindow ?? stack?.FirstOrDefault()?.View.WindowId;
		}

		internal ViewActivityInstance[] GlobalStack { get; }
		internal ViewActivityInstance[] GlobalVisibles { get; }
		internal ViewActivityInstance[] GlobalActives { get; }

		public int? DefaultWindow { get; }

		/// <summary>
		/// A null DefaultWindow is passed on as window 0.
		/// </summary>
		public IEnumerable<IViewActivityInstance> Stack => this.GetStack(DefaultWindow.GetValueOrDefault());

		public IEnumerable<IViewActivityInstance> Actives => this.GetActives(DefaultWindow.GetValueOrDefault());

		public IEnumerable<IViewActivityInstance> Visibles => this.GetVisibles(DefaultWindow.GetValueOrDefault());

		IEnumerable<IViewActivityInstance> IViewActivityStack.GlobalStack => GlobalStack;
		IEnumerable<IViewActivityInstance> IViewActivityStack.GlobalActives => GlobalActives;
		IEnumerable<IViewActivityInstance> IViewActivityStack.GlobalVisibles => GlobalVisibles;

		public override bool Equals(object obj)
		{
			if (!(obj is ViewActivitiesStack other))
			{
				return false;
			}

			return GlobalStack.SequenceEqual(other.GlobalStack)
				&& GlobalVisibles.SequenceEqual(other.GlobalVisibles)
				&& GlobalActives.SequenceEqual(other.GlobalActives);
		}

		public override int GetHashCode()
		{
			// XOR ignores order, so stacks with the same elements in a different order share a
			// hash while still being unequal; an instance listed twice in one array cancels itself
			// out.
			return GlobalStack.Aggregate(0, (hash, activity) => hash ^ activity.GetHashCode())
				^ GlobalVisibles.Aggregate(0, (hash, activity) => hash ^ activity.GetHashCode())
				^ GlobalActives.Aggregate(0, (hash, activity) => hash ^ activity.GetHashCode());
		}
	}
}
