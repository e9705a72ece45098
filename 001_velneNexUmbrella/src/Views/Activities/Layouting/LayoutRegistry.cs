/*
 * Maps activity names to the layouts that host them, ignoring case. Register adds one entry for
 * each view of a layout, and GetLayout looks an activity up or throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	public class LayoutRegistry : ILayoutRegistry
	{
		private readonly ConcurrentDictionary<string, LayoutInfos> _layouts = new ConcurrentDictionary<string, LayoutInfos>(StringComparer.OrdinalIgnoreCase);

		public LayoutInfos GetLayout(string activity)
		{
			LayoutInfos layout;
			if (_layouts.TryGetValue(activity, out layout))
			{
				return layout;
			}

			throw new IndexOutOfRangeException("Their is no layout registered for activity '{0}'. Be sure to register all layouts before start the app.".InvariantCultureFormat(activity));
		}

		public IEnumerable<LayoutInfos> GetLayouts()
		{
			// A layout with several views is stored once per activity, so Distinct collapses those
			// repeated values.
			return _layouts.Values.Distinct();
		}

		public LayoutRegistry Register(LayoutInfos layout)
		{
			foreach (var activity in layout.Views)
			{
				// TryAdd returns false for an activity already mapped. Entries this loop added
				// earlier for the same layout stay in the dictionary when it throws.
				if (!_layouts.TryAdd(activity.Activity, layout))
				{
					throw new InvalidOperationException("You cannot register 2 layouts for the same activity ('{0}').".InvariantCultureFormat(activity.Activity));
				}
			}
			return this;
		}
	}
}
