/*
 * Stand-in for the members of the Windows.UI.Xaml FrameworkElement of Uno on Android that controls
 * use, not the platform: the dependency property values, load and data context hooks, visibility, opacity, a set size, the measured
 * size, and property change notification. Nothing is drawn.
 */
using global::System;
using global::System.ComponentModel;
using global::System.Drawing;
using Android.Views;

namespace Windows.UI.Xaml
{
	public partial class FrameworkElement : INotifyPropertyChanged
	{
		public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0d));

		public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0d));

		public event PropertyChangedEventHandler PropertyChanged;

		public object GetValue(DependencyProperty dp) => DependencyObjectExtensions.GetValue(this, dp);

		public void SetValue(DependencyProperty dp, object value) => DependencyObjectExtensions.SetValue(this, dp, value);

		public void ClearValue(DependencyProperty dp) => DependencyObjectExtensions.ClearValue(this, dp);

		public Visibility Visibility { get; set; }

		public double Opacity { get; set; } = 1;

		/// <summary>
		/// The size set on the element; NaN when it takes the size of its children.
		/// </summary>
		public double Width { get; set; } = double.NaN;

		public double Height { get; set; } = double.NaN;

		public double ActualWidth => MeasuredWidth;

		public double ActualHeight => MeasuredHeight;

		/// <summary>
		/// Measures the element; none unless the element has its own.
		/// </summary>
		protected virtual Controls.ILayouter Layouter => null;

		protected virtual void OnLoaded()
		{
		}

		protected virtual void OnUnloaded()
		{
		}

		protected virtual void OnDataContextChanged()
		{
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (Visibility == Visibility.Collapsed)
			{
				SetMeasuredDimension(0, 0);
				return;
			}
			if (Layouter == null)
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			}
			else
			{
				var size = Layouter.Measure(new SizeF(widthMeasureSpec, heightMeasureSpec));
				SetMeasuredDimension((int)size.Width, (int)size.Height);
			}
			SetMeasuredDimension(double.IsNaN(Width) ? MeasuredWidth : (int)Width, double.IsNaN(Height) ? MeasuredHeight : (int)Height);
		}
	}

	/// <summary>
	/// Measures and invalidates elements through their Android views.
	/// </summary>
	public static class IFrameworkElementHelper
	{
		public static SizeF Measure(this IFrameworkElement element, SizeF availableSize)
		{
			var view = (View)element;
			view.Measure(ToSpec(availableSize.Width), ToSpec(availableSize.Height));
			return new SizeF(view.MeasuredWidth, view.MeasuredHeight);
		}

		public static IDependencyObject GetTemplateChild(IFrameworkElement element, string name) => element.FindName(name) as IDependencyObject;

		public static void InvalidateMeasure(object element) => (element as View)?.RequestLayout();

		internal static int ToSpec(float size) => size >= int.MaxValue ? int.MaxValue : (int)size;
	}
}
