/*
 * Gets and releases Android views keyed by layout infos and a window id; the provider is
 * disposable.
 */
using System;
using Android.Views;

namespace velneNex.Umbrella.Activities.ViewActivities
{
	public interface IViewProvider : IDisposable
	{
		View Get(LayoutViewInfos infos, int windowId);

		void Release(LayoutViewInfos infos, int windowId, View view);
	}
}
