/*
 * Stand-in for Uno's layouters, not the platform: a layouter measures its panel through its
 * MeasureOverride and measures a child through the panel; a content control's layouter measures to
 * the largest of the control's child views. Arranging places nothing, as nothing is drawn.
 */
using global::System;
using global::System.Drawing;
using Android.Views;

namespace Windows.UI.Xaml.Controls
{
	public interface ILayouter
	{
		SizeF Measure(SizeF availableSize);

		void Arrange(RectangleF finalRect);

		SizeF MeasureChild(View view, SizeF slotSize);

		void ArrangeChild(View view, RectangleF frame);

		SizeF GetDesiredSize(View view);
	}

	public abstract class Layouter<T> : ILayouter
		where T : View
	{
		protected Layouter(T panel)
		{
			Panel = panel;
		}

		protected T Panel { get; }

		protected abstract string Name { get; }

		public SizeF Measure(SizeF availableSize) => MeasureOverride(availableSize);

		public void Arrange(RectangleF finalRect) => ArrangeOverride(finalRect.Size);

		public SizeF MeasureChild(View view, SizeF slotSize)
		{
			MeasureChild(view, IFrameworkElementHelper.ToSpec(slotSize.Width), IFrameworkElementHelper.ToSpec(slotSize.Height));
			return GetDesiredSize(view);
		}

		public void ArrangeChild(View view, RectangleF frame)
		{
		}

		public SizeF GetDesiredSize(View view) => new SizeF(view.MeasuredWidth, view.MeasuredHeight);

		protected abstract SizeF MeasureOverride(SizeF availableSize);

		protected abstract void ArrangeOverride(SizeF finalSize);

		protected abstract void MeasureChild(View view, int widthSpec, int heightSpec);
	}

	public abstract class ContentControlLayouter<T> : Layouter<T>
		where T : ContentControl
	{
		protected ContentControlLayouter(T control) : base(control)
		{
		}

		protected override SizeF MeasureOverride(SizeF availableSize)
		{
			var size = SizeF.Empty;
			for (var i = 0; i < Panel.ChildCount; i++)
			{
				var child = MeasureChild(Panel.GetChildAt(i), availableSize);
				size = new SizeF(Math.Max(size.Width, child.Width), Math.Max(size.Height, child.Height));
			}
			return size;
		}

		protected override void ArrangeOverride(SizeF finalSize)
		{
		}
	}
}
