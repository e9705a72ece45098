/*
 * Stand-in for Uno's Android view helpers, not the platform: the views under a view group, depth
 * first, that a selector takes, down to a given depth.
 */
using global::System;
using global::System.Collections.Generic;
using Android.Views;

namespace Uno.UI
{
	public static class ViewExtensions
	{
		public static IEnumerable<View> EnumerateAllChildren(this ViewGroup group, Func<View, bool> selector, int maxDepth = 20)
		{
			if (maxDepth <= 0)
			{
				yield break;
			}
			for (var i = 0; i < group.ChildCount; i++)
			{
				var child = group.GetChildAt(i);
				if (selector(child))
				{
					yield return child;
				}
				if (child is ViewGroup childGroup)
				{
					foreach (var view in childGroup.EnumerateAllChildren(selector, maxDepth - 1))
					{
						yield return view;
					}
				}
			}
		}
	}
}
