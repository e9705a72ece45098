/*
 * Decides once, at type initialization, whether the device is handheld, from the screen layout
 * size class in the current Android context's configuration. Only extra-large layouts count as not
 * handheld.
 */
using System;
using System.Reactive;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract;
using velneNex.Umbrella.Collections;
using System.Collections.Immutable;

using Android.Content.Res;
using Uno.UI;

namespace velneNex.Umbrella.Services
{
	public static class HardwareHelper
    {
		public static bool IsHandheld { get; } = GetIsHandheld();
		private static readonly bool HasTouch = GetHasTouch();

		/// <summary>
		/// Touch support is fixed to true rather than queried.
		/// </summary>
		private static Boolean GetHasTouch() => true;
		private static Boolean GetIsHandheld()
		{
			// The mask keeps only the size bits of the layout; small, normal, large, undefined and
			// any other value fall through to true.
			switch (ContextHelper.Current.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask)
			{
				case ScreenLayout.SizeXlarge:
					return false;
				case ScreenLayout.SizeNormal:
				case ScreenLayout.SizeLarge:
				case ScreenLayout.SizeUndefined:
				default:
					return true;
			}
		}

	}
}
