/*
 * Visibility choice used when a value is true.
 */
namespace velneNex.Umbrella.Views.Converters
{
	using Windows.UI.Xaml;

	public enum VisibilityIfTrue
	{
		Visible,
		Collapsed
	}
}
