/*
 * Contract for an item that can be laid out: it has a Guid and a view id, creates its view
 * asynchronously from layout information, and reports its LayoutableState as a stream.
 */
using System.Threading.Tasks;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	using velneNex.Umbrella.Presentation.Activities.ViewActivities;
	using velneNex.Umbrella.Views.Services.ViewPresenters;
	using System;
	using Windows.UI.Xaml;

	public interface ILayoutable
	{
		Guid Id { get; }

		IViewId ViewId { get; }

		Task<ILayoutableView> CreateView(System.Threading.CancellationToken ct, LayoutingInfos layoutingInfos);

		IObservable<LayoutableState> GetAndObserveState();
	}
}
