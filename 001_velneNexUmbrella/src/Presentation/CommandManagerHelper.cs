/*
 * Keeps event handlers through weak references, so that a command does not keep alive the views
 * that listen to it.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation
{
	internal static class CommandManagerHelper
	{
		internal static void AddWeakReferenceHandler(ref List<WeakReference> handlers, EventHandler handler, int defaultListSize)
		{
			if (handlers == null)
			{
				handlers = new List<WeakReference>(defaultListSize > 0 ? defaultListSize : 4);
			}
			handlers.Add(new WeakReference(handler));
		}

		internal static void RemoveWeakReferenceHandler(List<WeakReference> handlers, EventHandler handler)
		{
			if (handlers != null)
			{
				handlers.RemoveAll(reference => reference.Target == null || (EventHandler)reference.Target == handler);
			}
		}
	}
}
