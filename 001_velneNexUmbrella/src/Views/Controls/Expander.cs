/*
 * Shows its content in an Opened or Closed visual state of the OpenStates group, chosen by
 * IsOpened. Changes to IsOpened or PresenterHeight reapply the state with transitions, while
 * Loaded applies it without them. During each measure pass the private layouter runs the base
 * measure first and then calls UpdateContentHeight, which measures the content's natural height
 * once and stores it in PresenterHeight. A DataContext change sets IsOpened back to false.
 */
using System.Drawing;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Views.Extensions;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace velneNex.Umbrella.Views.Controls
{
	[TemplateVisualState(Name = "Closed", GroupName = "OpenStates")]
	[TemplateVisualState(Name = "Opened", GroupName = "OpenStates")]
	public sealed class Expander : ContentControl
	{
		/// <summary>
		/// The callback runs only when the value actually changes, and it moves to the matching
		/// state with transitions.
		/// </summary>
		public static readonly DependencyProperty IsOpenedProperty = DependencyProperty.Register("IsOpened", typeof(bool), typeof(Expander), new PropertyMetadata(false, (d, e) => (d as Expander)?.UpdateOpenVisualStates(true)));

		#region IsOpened

		public bool IsOpened
		{
			get { return (bool)GetValue(IsOpenedProperty); }
			set { SetValue(IsOpenedProperty, value); }
		}

		#endregion

		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(Expander), new PropertyMetadata(null));

		#region Header

		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		#endregion

		public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Expander), new PropertyMetadata(null));

		#region HeaderTemplate

		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		#endregion
		
		/// <summary>
		/// 0 means the content height has not been measured yet; storing a measured height
		/// reapplies the current visual state.
		/// </summary>
		public static readonly DependencyProperty PresenterHeightProperty = DependencyProperty.Register("PresenterHeight", typeof(double), typeof(Expander), new PropertyMetadata(0.0, (d, e) => (d as Expander)?.UpdateOpenVisualStates(true)));

		#region PresenterHeight

		public double PresenterHeight
		{
			get { return (double)GetValue(PresenterHeightProperty); }
			set { SetValue(PresenterHeightProperty, value); }
		}

	
		#endregion

		private void UpdateContentHeight()
		{
			// Measures only while the height is 0: once content measures at 120, PresenterHeight
			// stays 120 on later passes even if Content changes; content that measures 0 is
			// measured again each pass.
			if (PresenterHeight == 0)
			{
				// try to measure if the content is a UIElement
				var contentAsUIElement = Content as IFrameworkElement;
				if (contentAsUIElement == null)
				{
					// if not, we'll create a ContentPresenter to measure it.
					var presenter = new ContentPresenter
					{
						Content = Content,
						ContentTemplate = ContentTemplate,
						ContentTemplateSelector = ContentTemplateSelector
					};
					// Infinite width and height let the content report its full natural height
					// without any constraint.
					PresenterHeight = IFrameworkElementHelper.Measure(presenter, new SizeF(float.PositiveInfinity, float.PositiveInfinity)).Height;
				}
				else
				{
					PresenterHeight = IFrameworkElementHelper.Measure(contentAsUIElement, new SizeF(float.PositiveInfinity, float.PositiveInfinity)).Height;
				}
			}
		}
		
		public Expander()
		{
			// The Layouter override returns this field, so it must be set here before any layout
			// pass runs.
			_layouter = new ExpanderLayouter(this);

			// No transitions on load, so the first state shows at once without animation.
			Loaded += (s, e) => UpdateOpenVisualStates(false);
		}

		private void UpdateOpenVisualStates(bool useTransitions)
		{
			if(IsOpened)
			{
				// Opened state change
				VisualStateManager.GoToState(this, "Opened", useTransitions);
			}
			else
			{
				VisualStateManager.GoToState(this, "Closed", useTransitions);
			}
		}
		
		protected override ILayouter Layouter
		{
			get { return _layouter; }
		}
		private ILayouter _layouter;

		private class ExpanderLayouter : ContentControlLayouter<Expander>
		{
			protected override void MeasureChild(Android.Views.View view, int widthSpec, int heightSpec)
			{
				Panel.MeasureChild(view, widthSpec, heightSpec);
			}

			protected override string Name => Panel.Name;

			public ExpanderLayouter(Expander view) : base(view)
			{
			}

			protected override SizeF MeasureOverride(SizeF availableSize)
			{
				var s = base.MeasureOverride(availableSize);

				// This runs after the base measure, so the stored height comes from a pass that
				// has just completed.
				Panel.UpdateContentHeight();

				return s;
			}
		}

		protected override void OnDataContextChanged()
		{
			base.OnDataContextChanged();
			// Each new DataContext collapses the expander; through the IsOpened callback this
			// moves to Closed only if it was open.
			IsOpened = false;
		}
	}
}
