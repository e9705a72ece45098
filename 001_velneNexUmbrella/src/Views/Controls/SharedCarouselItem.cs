/*
 * A ContentControl that adds only an AngleOffset dependency property, a double defaulting to 0,
 * for bindings and styles to set or read.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace velneNex.Umbrella.Views.Controls
{
	public class SharedCarouselItem : ContentControl
	{
		public static readonly DependencyProperty AngleOffsetProperty = DependencyProperty.Register("AngleOffset", typeof(double), typeof(SharedCarouselItem), new PropertyMetadata(0d));

		public double AngleOffset
		{
			get { return (double)GetValue(AngleOffsetProperty); }
			set { SetValue(AngleOffsetProperty, value); }
		}
	}

}
