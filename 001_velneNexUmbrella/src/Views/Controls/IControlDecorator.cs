/*
 * Wraps or alters a framework element and returns the element to use.
 */
namespace velneNex.Umbrella.Views.Controls
{
	public interface IControlDecorator
	{
		Windows.UI.Xaml.IFrameworkElement Decorate(Windows.UI.Xaml.IFrameworkElement element);
	}
}
