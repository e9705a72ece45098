/*
 * Describes a layout by name, with a factory that creates its ILayout and a list of view
 * descriptions that starts empty.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	public class LayoutInfos
	{
		public LayoutInfos()
		{
			Views = new List<LayoutViewInfos>();
		}

		public string Name { get; set; }
		public Func<ILayout> Factory { get; set; }

		public IList<LayoutViewInfos> Views { get; }
	}
}
