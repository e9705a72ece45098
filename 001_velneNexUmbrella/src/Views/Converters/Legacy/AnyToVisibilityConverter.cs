/*
 * Shows an element when the bound value is a non-empty collection and hides it otherwise. The
 * result is an Android ViewStates value, and a parameter can invert it.
 */
using System;
using System.Linq;
using Android.Views;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Views.Converters.Legacy
{
	[Legacy("NV0054")]
	public class AnyToVisibilityConverter : IValueConverter
	{
		#region Methods
		public object Convert(object value, Type targetType, object parameter, string culture)
		{
			// A parameter of "I" or "INVERSE", in any case, swaps the two states.
			var inverse = parameter != null && (parameter.ToString().ToUpperInvariant() == "I" || parameter.ToString().ToUpperInvariant() == "INVERSE");
			var visible = !inverse ? ViewStates.Visible : ViewStates.Gone;
			var collapsed = !inverse ? ViewStates.Gone : ViewStates.Visible;

			var ienumerable = value as System.Collections.IEnumerable;

			// Null or non-enumerable values count as empty. Strings are enumerable, so "" gives
			// Gone and "a" gives Visible.
			return (ienumerable != null) && ienumerable.Cast<object>().Any() ? visible : collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
