/*
 * Handle to a presented view. It streams the view's ViewState and can bring the view into view or
 * destroy it. Both calls take an optional null-default callback that yields an animation, and
 * destroy uses page transitions by default.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using View = global::Android.Views.View;

	public interface IViewReference<out TView>
		where TView : View
	{
		IObservable<ViewState> GetAndObserveState();

		Task BringIntoView(CancellationToken ct, FuncAsync<TView, ActionAsync> onBringingIntoView = null);

		Task Destroy(CancellationToken ct, FuncAsync<TView, ActionAsync> onRemoving = null, bool usePageTransitions = true);
	}
}
