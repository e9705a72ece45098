using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Views.Activities
{
	internal class AbortedViewActivityInstance : IViewActivityInstance
	{
		public AbortedViewActivityInstance(IViewActivity activity)
		{
			Activity = activity;
		}

		public IViewActivity Activity { get; }

		public IViewActivityView View { get; }

		/// <summary>
		/// Emits a single null then completes, delivered through the default scheduler rather than
		/// during subscription.
		/// </summary>
		public IObservable<ILayoutedView> GetAndObserveView() => Observable.Return((ILayoutedView)null, Concurrency.Schedulers.Default);

		public IViewActivitiesGroupInstance Context { get; }

		public async Task Stop(CancellationToken ct) { }

		public async Task<ViewModelBase> GetViewModel(CancellationToken ct) => null;

		public override bool Equals(object obj)
			=> obj is AbortedViewActivityInstance;

		/// <summary>
		/// Every instance is equal, so the hash must be constant to keep hashed collections
		/// consistent.
		/// </summary>
		public override int GetHashCode()
			=> 0;
	}
}
