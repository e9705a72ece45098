/*
 * Builds the async animation that replaces an old view with a new one in a given direction.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using Windows.UI.Xaml.Controls;
	using View = global::Android.Views.View;

	public delegate ActionAsync TransitionAnimationFactory<in TPresenter>(TPresenter presenter, Panel container, View oldView, View newView, TransitionDirection direction);
}
