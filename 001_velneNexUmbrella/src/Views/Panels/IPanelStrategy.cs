/*
 * Layout logic that a StrategyBasedPanel delegates to. Attach binds it to a panel and returns a
 * handle for detaching. Measure and Arrange receive the panel and its child views and return
 * sizes.
 */
using velneNex.Umbrella.Collections;

namespace velneNex.Umbrella.Views.Panels
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;
	using View = global::Android.Views.View;

	public interface IPanelStrategy
	{
		IDisposable Attach(StrategyBasedPanel panel);

		SizeF Measure(StrategyBasedPanel parent, IEnumerable<View> children, SizeF availableSize);

		SizeF Arrange(StrategyBasedPanel parent, IEnumerable<View> children, SizeF finalSize);
	}
}
