/*
 * Describes one layoutable item placed by a layout, with its view, state flags and region.
 * Equality and hashing use only the item's id and state.
 */
using System;
using Android.Views;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	public class Layouted
	{
		public Layouted(
			ILayoutable layoutable,
			View view,
			LayoutedState state,
			string regionName
		)
		{
			Layoutable = layoutable;
			View = view;
			State = state;
			RegionName = regionName;
		}

		/// <summary>
		/// Read through Layoutable on each access rather than stored.
		/// </summary>
		public Guid Id => Layoutable.Id;

		public ILayoutable Layoutable { get; private set; }
		public View View { get; private set; }
		public LayoutedState State { get; private set; }
		private string RegionName { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as Layouted;
			return other != null
				&& Id == other.Id
				&& State == other.State;
		}

		public override int GetHashCode()
		{
			// Combines the same two values Equals compares, so equal instances hash alike.
			return Id.GetHashCode() ^ State.GetHashCode();
		}
	}
}
