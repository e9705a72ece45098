/*
 * Stores per-type pooling settings (whether recycling is allowed and how many instances to
 * preload) as named values attached to the Type in a weak dictionary. The getters return null when
 * nothing was set, which Pool reads as the signal to fall back to its own defaults.
 */
using System.Reactive;
using System.Windows;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Windows.UI.Core;
using velneNex.Umbrella.Collections;
using System.Collections.Concurrent;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Patterns.Pooling
{
	public static class InstancePooling
	{
		private readonly static WeakAttachedDictionary<Type, string> _attachedProperties = new WeakAttachedDictionary<Type, string>();

		public static void SetIsRecyclable(Type type, bool canPool)
		{
			_attachedProperties.SetValue(type, "IsRecyclable", (bool?)canPool);
		}

		public static bool? IsRecyclable(Type type)
		{
			return _attachedProperties.GetValue(type, "IsRecyclable", () => (bool?)null);
		}

		public static void SetPreloadableInstancesCount(Type type, int instanceCount)
		{
			// For this type, this count takes precedence over the count passed to a Pool's
			// constructor.
			_attachedProperties.SetValue(type, "PreloadCount", (int?)instanceCount);
		}

		public static int? GetPreloadableInstancesCount(Type type)
		{
			return _attachedProperties.GetValue(type, "PreloadCount", () => (int?) null);
		}
	}
}
