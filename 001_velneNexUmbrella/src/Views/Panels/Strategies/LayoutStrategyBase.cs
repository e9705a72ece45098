/*
 * Base class for StrategyBasedPanel layout strategies. Subclasses supply Measure and Arrange, and
 * Attach records the owning panel, returning a disposable that clears it. Also provides shared
 * zero size and rectangle constants.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Windows.UI.Xaml;
using Android.Views;
using System.Drawing;

namespace velneNex.Umbrella.Views.Panels.Strategies
{
	public abstract class LayoutStrategyBase : IPanelStrategy, IDependencyObject
	{
		private StrategyBasedPanel _associatedPanel;

		private string _stateCondition;

		public readonly static SizeF ZeroSize = new SizeF(0f, 0f);

		public readonly static RectangleF ZeroRect = new RectangleF(0f, 0f, 0f, 0f);

		private StrategyBasedPanel AssociatedPanel
		{
			set
			{
				this._associatedPanel = value;
			}
		}

		public abstract SizeF Arrange(StrategyBasedPanel parent, IEnumerable<View> children, SizeF finalSize);

		public IDisposable Attach(StrategyBasedPanel panel)
		{
			AssociatedPanel = panel;
			// The panel disposes this when it switches strategies, so a detached strategy no
			// longer points at its old panel.
			return Disposable.Create(() => AssociatedPanel = null);
		}

		public abstract SizeF Measure(StrategyBasedPanel parent, IEnumerable<View> children, SizeF availableSize);

		public string StateCondition
		{
			get
			{
				return this._stateCondition;
			}
		}
	}
}
