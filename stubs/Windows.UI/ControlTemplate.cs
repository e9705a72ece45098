/*
 * Stand-in for the Windows.UI.Xaml control template of Uno on Android, not the platform: the tree
 * that a control adds when its template is applied.
 */
using global::System;
using Android.Views;

namespace Windows.UI.Xaml.Controls
{
	public class ControlTemplate : DataTemplate
	{
		public ControlTemplate(Func<View> build) : base(build)
		{
		}
	}
}
