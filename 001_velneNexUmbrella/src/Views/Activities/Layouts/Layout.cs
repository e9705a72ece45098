/*
 * Generates anonymous layout names numbered from one shared counter, and stores string-keyed
 * values attached to ILayout and view instances. IsStackableLayout reads one such value.
 */
using System;
using System.Threading;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Views.Activities.Layouting;

namespace velneNex.Umbrella.Views.Activities.Layouts
{
	/// <summary>
	/// Layout name generator and ILayout attached properties
	/// </summary>
	public static class Layout
	{
		private static readonly WeakAttachedDictionary<ILayout, string> _layoutProperties = new WeakAttachedDictionary<ILayout, string>();
		private static readonly WeakAttachedDictionary<Android.Views.View, string> _properties = new WeakAttachedDictionary<Android.Views.View, string>();
		private static int _instanceNumber;

		public static string GenerateAnonymousName()
		{
			// Interlocked keeps numbers distinct across threads; the third call yields
			// "AnonymousLayout_003", and counts above 999 print in full.
			return "AnonymousLayout_{0:000}".InvariantCultureFormat(Interlocked.Increment(ref _instanceNumber));
		}
		public static string GenerateAnonymousName(Type type)
		{
			// Uses the same counter as the parameterless overload and appends the type's short
			// name, e.g. "AnonymousLayout_004_Grid".
			return "AnonymousLayout_{0:000}_{1}".InvariantCultureFormat(Interlocked.Increment(ref _instanceNumber), type.Name);
		}

		internal static bool IsStackableLayout(this ILayout layout)
		{
			// The factory supplies false for layouts without a stored "IsStackable" value.
			return _layoutProperties.GetValue(
				layout, 
				"IsStackable", 
				() => false
				);
		}
	}
}
