/*
 * Stand-in for the measuring of Android views, not the platform: a measure spec here is simply the
 * available size in pixels (int.MaxValue when unbounded); a view measures to nothing, a view group
 * to the largest of its children, and a layout request is counted.
 */
using global::System;

namespace Android.Views
{
	public partial class View
	{
		public int MeasuredWidth { get; private set; }

		public int MeasuredHeight { get; private set; }

		/// <summary>
		/// How many times a layout was requested.
		/// </summary>
		public int LayoutRequests { get; private set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(0, 0);

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		public virtual void RequestLayout()
		{
			LayoutRequests++;
			Parent?.RequestLayout();
		}
	}

	public partial class ViewGroup
	{
		public class LayoutParams : global::Java.Lang.Object
		{
			public const int MatchParent = -1;

			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = 0, height = 0;
			foreach (var child in _children)
			{
				MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
				width = Math.Max(width, child.MeasuredWidth);
				height = Math.Max(height, child.MeasuredHeight);
			}
			SetMeasuredDimension(Math.Min(width, widthMeasureSpec), Math.Min(height, heightMeasureSpec));
		}

		protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec) => child.Measure(parentWidthMeasureSpec, parentHeightMeasureSpec);
	}
}
