/*
 * Exposes an activity and its depth by reading through to a shared group item, so later changes to
 * the item's Depth show here, alongside the owning group.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Logging;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public class ViewActivityInfos
	{
		private readonly ViewActivitiesGroupItem _item;

		public ViewActivityInfos(IViewActivitiesGroup group, ViewActivitiesGroupItem item)
		{
			_item = item;

			Group = group;
		}

		public int Depth => _item.Depth;

		public IViewActivity Activity => _item.Activity;

		public IViewActivitiesGroup Group { get; }
	}
}
