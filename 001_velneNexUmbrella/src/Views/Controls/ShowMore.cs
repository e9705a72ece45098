/*
 * Holds content and switches between Opened and Closed visual states based on IsOpened. It
 * measures the content at unbounded size and stores that height in PresenterHeight. It also
 * exposes PreviewHeight for the template. PresenterHeight acts as a cache where 0 means not
 * measured. Content, template and template selector changes reset it to 0 and measure again, and
 * the nested layouter checks it again after each measure pass. Changes to IsOpened or
 * PresenterHeight apply the current state again with transitions.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace velneNex.Umbrella.Views.Controls
{
	[TemplateVisualState(GroupName = "OpenStates", Name = "Closed")]
	[TemplateVisualState(GroupName = "OpenStates", Name = "Opened")]
	public class ShowMore : ContentControl
	{
		private const string Opened = "Opened";
		private const string Closed = "Closed";

		private ILayouter _layouter;

		/// <summary>
		/// The ShowMoreLayouter created in the constructor handles measuring for this control.
		/// </summary>
		protected override ILayouter Layouter => _layouter;


		public ShowMore()
		{
			_layouter = new ShowMoreLayouter(this);

			Loaded += (s, e) =>
			{
				// No transitions on load, so the first state appears at once.
				UpdateOpenVisualStates(false);
			};
		}

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			UpdateContentHeight();
		}

		public bool IsOpened { get { return (bool)GetValue(IsOpenedProperty); } set { SetValue(IsOpenedProperty, value); } }

		public static readonly DependencyProperty IsOpenedProperty =
			DependencyProperty.Register("IsOpened", typeof(bool), typeof(ShowMore), new PropertyMetadata(false, OnIsOpenedChanged));

		private static void OnIsOpenedChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			(d as ShowMore)?.UpdateOpenVisualStates(true);
		}

		public double PreviewHeight { get { return (double)GetValue(PreviewHeightProperty); } set { SetValue(PreviewHeightProperty, value); } }

		public static readonly DependencyProperty PreviewHeightProperty =
			DependencyProperty.Register("PreviewHeight", typeof(double), typeof(ShowMore), new PropertyMetadata(0d));

		public double PresenterHeight { get { return (double)GetValue(PresenterHeightProperty); } set { SetValue(PresenterHeightProperty, value); } }

		public static readonly DependencyProperty PresenterHeightProperty =
			DependencyProperty.Register("PresenterHeight", typeof(double), typeof(ShowMore), new PropertyMetadata(0d, OnPresenterHeight));

		/// <summary>
		/// A new height makes the control enter the current Opened or Closed state again.
		/// </summary>
		private static void OnPresenterHeight(object d, DependencyPropertyChangedEventArgs e)
		{
			(d as ShowMore)?.UpdateOpenVisualStates(true);
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);

			// Resetting to 0 makes UpdateContentHeight measure again instead of keeping the old
			// content's height.
			PresenterHeight = 0;
			UpdateContentHeight();
		}

		protected override void OnContentTemplateChanged(DataTemplate oldContentTemplate, DataTemplate newContentTemplate)
		{
			base.OnContentTemplateChanged(oldContentTemplate, newContentTemplate);

			PresenterHeight = 0;
			UpdateContentHeight();
		}

		protected override void OnContentTemplateSelectorChanged(DataTemplateSelector oldContentTemplateSelector, DataTemplateSelector newContentTemplateSelector)
		{
			base.OnContentTemplateSelectorChanged(oldContentTemplateSelector, newContentTemplateSelector);

			PresenterHeight = 0;
			UpdateContentHeight();
		}

		/// <summary>
		/// Measures only while PresenterHeight is 0, so a measured height of 0 leads to another
		/// measure on the next call. Content that is not a framework element is measured through a
		/// temporary ContentPresenter with the same content, template and selector. The infinite
		/// size yields the content's full natural height.
		/// </summary>
		private void UpdateContentHeight()
		{
			if (PresenterHeight == 0)
			{
				var contentPresenter = Content as IFrameworkElement;

				if (contentPresenter == null)
				{
					contentPresenter = new ContentPresenter
					{
						Content = Content,
						ContentTemplate = ContentTemplate,
						ContentTemplateSelector = ContentTemplateSelector
					};
					PresenterHeight = contentPresenter.Measure(new System.Drawing.SizeF(float.PositiveInfinity, float.PositiveInfinity)).Height;
				}
				else
				{
					PresenterHeight = contentPresenter.Measure(new System.Drawing.SizeF(float.PositiveInfinity, float.PositiveInfinity)).Height;
				}
			}
		}

		private void UpdateOpenVisualStates(bool useTransitions)
		{
			if (IsOpened)
			{
				VisualStateManager.GoToState(this, Opened, useTransitions);
			}
			else
			{
				VisualStateManager.GoToState(this, Closed, useTransitions);
			}
		}

		/// <summary>
		/// Measures each child through the ShowMore control and refreshes the content height after
		/// the base measure.
		/// </summary>
		private class ShowMoreLayouter : ContentControlLayouter<ShowMore>
		{
			protected override void MeasureChild(Android.Views.View view, int widthSpec, int heightSpec)
			{
				this.Panel.MeasureChild(view, widthSpec, heightSpec);
			}


			public ShowMoreLayouter(ShowMore view) : base(view)
			{
			}

			protected override string Name => this.Panel.Name;

			protected override System.Drawing.SizeF MeasureOverride(System.Drawing.SizeF availableSize)
			{
				var presenterSize = base.MeasureOverride(availableSize);

				// Does nothing unless PresenterHeight was reset to 0 or never measured.
				Panel.UpdateContentHeight();

				return presenterSize;
			}
		}
	}
}
