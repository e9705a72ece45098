/*
 * Panel that hands measuring and arranging to a pluggable IPanelStrategy held in the Strategy
 * dependency property. Setting Strategy attaches the new strategy, disposes the previous
 * attachment and requests a layout. A nested layouter, created in the constructor, receives the
 * platform measure and arrange passes. It forwards them to GenericMeasureOverride and
 * GenericArrangeOverride, which pass the children to the strategy. Strategies in turn measure and
 * place children through MeasureChild, ArrangeChild and GetDesiredSize, which route back through
 * that layouter.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Views;
using velneNex.Umbrella.Extensions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Views.Panels
{
	public class StrategyBasedPanel : Windows.UI.Xaml.Controls.Panel
	{
		public readonly static SizeF ZeroSize = new SizeF(0f, 0f);

		public readonly static Point ZeroPoint = new Point(0, 0);

		public readonly static RectangleF ZeroRect = new RectangleF(ZeroPoint, ZeroSize);

		public static readonly DependencyProperty StrategyProperty;

		/// <summary>
		/// Holds the disposable returned by the current strategy's Attach.
		/// </summary>
		private readonly SerialDisposable _attachment = new SerialDisposable();

		private StrategyBasedPanel.StrategyBasedPanelLayouter _layouter;

		protected override ILayouter Layouter
		{
			get
			{
				return (ILayouter) _layouter;
			}
		}

		public IPanelStrategy Strategy
		{
			get
			{
				return (IPanelStrategy)GetValue(StrategyProperty);
			}
			set
			{
				SetValue(StrategyProperty, value);
			}
		}

		static StrategyBasedPanel()
		{
			// Default is null, so a new panel has no strategy and measures to zero until one is
			// set.
			StrategyBasedPanel.StrategyProperty = DependencyProperty.Register("Strategy", typeof(IPanelStrategy), typeof(StrategyBasedPanel), new PropertyMetadata((object)null, new PropertyChangedCallback(StrategyChanged)));
		}

		public StrategyBasedPanel()
		{
			PartialInitialize();
		}

		private void PartialInitialize()
		{
			_layouter = new StrategyBasedPanelLayouter(this);
		}

		private static void StrategyChanged(object snd, DependencyPropertyChangedEventArgs evt)
		{
			StrategyBasedPanel descriptor = snd as StrategyBasedPanel;
			if (descriptor == null)
			{
				return;
			}
			descriptor.AttachNewStrategy(evt.NewValue as IPanelStrategy);
		}

		private void AttachNewStrategy(IPanelStrategy strategy)
		{
			IDisposable attachment = null;
			if (strategy != null)
			{
				attachment = strategy.Attach(this);
			}
			// Assigning to the SerialDisposable disposes the previous strategy's attachment, and a
			// null strategy simply detaches the old one.
			_attachment.Disposable = attachment;
			InvalidateMeasure();
		}

		/// <summary>
		/// Property-changed callback shaped like StrategyChanged that only requests a new layout
		/// when the sender is a StrategyBasedPanel.
		/// </summary>
		protected static void LayoutChanged(object snd, DependencyPropertyChangedEventArgs evt)
		{
			StrategyBasedPanel descriptor = snd as StrategyBasedPanel;
			if (descriptor == null)
			{
				return;
			}
			descriptor.InvalidateMeasure();
		}

		/// <summary>
		/// Hides the base member with new: it logs, then asks Android for a layout pass through
		/// RequestLayout.
		/// </summary>
		public new void InvalidateMeasure()
		{
			this.Log().Debug("InvalidateMeasure");
			RequestLayout();
		}

		public new void MeasureChild(View element, SizeF availableSize)
		{
			Layouter.MeasureChild(element, availableSize);
		}

		public new void ArrangeChild(View element, RectangleF availableSize)
		{
			Layouter.ArrangeChild(element, availableSize);
		}

		public new SizeF GetDesiredSize(View element)
		{
			return Layouter.GetDesiredSize(element);
		}

		private SizeF GenericMeasureOverride(SizeF availableSize)
		{
			// Any of these cases yields ZeroSize without consulting the strategy; for example, an
			// available size of 0 by 500 returns ZeroSize despite the height, because only the
			// width is tested.
			if (Strategy == null
				|| (Math.Abs(availableSize.Width) < double.Epsilon)
				|| Visibility == Visibility.Collapsed
				|| Children.Count == 0)
			{
				return StrategyBasedPanel.ZeroSize;
			}
			// ToArray hands the strategy a snapshot of Children taken at measure time.
			return Strategy.Measure(this, Children.ToArray<View>(), availableSize);
		}

		private SizeF GenericArrangeOverride(SizeF finalSize)
		{
			if (Strategy == null
				|| (Math.Abs(finalSize.Width) < double.Epsilon)
				|| Visibility == Visibility.Collapsed
				|| Children.Count == 0)
			{
				return StrategyBasedPanel.ZeroSize;
			}
			return Strategy.Arrange(this, Children.ToArray<View>(), finalSize);
		}

		private class StrategyBasedPanelLayouter : Layouter<StrategyBasedPanel>
		{
			protected override string Name
			{
				get
				{
					// Reports the owning panel's Name as the layouter's name.
					return Panel.Name;
				}
			}

			public StrategyBasedPanelLayouter(StrategyBasedPanel panel)
				: base(panel)
			{
			}

			protected override SizeF MeasureOverride(SizeF availableSize)
			{
				return Panel.GenericMeasureOverride(availableSize);
			}

			protected override void ArrangeOverride(SizeF finalSize)
			{
				Panel.GenericArrangeOverride(finalSize);
			}

			protected override void MeasureChild(View view, int widthSpec, int heightSpec)
			{
				Panel.MeasureChild(view, widthSpec, heightSpec);
			}
		}
	}
}
