/*
 * A named presenter that creates a view from an async provider and returns a reference to it under
 * an identifier.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System.Threading;
	using System.Threading.Tasks;
	using View = global::Android.Views.View;

	public interface IViewPresenter
	{
		string Name { get; }

		Task<IViewReference<TView>> Create<TView>(CancellationToken ct, IViewId identifier, FuncAsync<TView> viewProvider)
			where TView : View;
	}
}
