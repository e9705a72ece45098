/*
 * Registry helpers: one finds an activity's view entry inside its layout, the other registers a
 * single View type as its own anonymous layout.
 */
using Android.Views;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Activities.Layouts;
using velneNex.Umbrella.Views.Services.ViewPresenters;
using System;
using System.Linq;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	public static class LayoutRegistryExtensions
	{
		public static LayoutViewInfos GetLayoutView(this ILayoutRegistry registry, string activity)
		{
			// GetLayout throws first for an unknown activity. Both lookups compare
			// case-insensitively, so First finds the entry the key came from.
			return registry.GetLayout(activity).Views.First(v => v.Activity.Equals(activity, StringComparison.OrdinalIgnoreCase));
		}

		public static LayoutRegistry RegisterPage<TPage>(this LayoutRegistry registry, IViewPresenter presenter, string activity) where TPage : View
		{
			var name = Layout.GenerateAnonymousName(typeof(TPage));

			// The factory defers the presenter call until the layout is actually created, reusing
			// the generated name.
			var infos = new LayoutInfos
			{
				Name = name,
				Factory = () => presenter.AsSingleViewLayout(name)
			};

			infos.Views.Add(new LayoutViewInfos(activity, typeof(TPage)));

			return registry.Register(infos);
		}
	}
}
