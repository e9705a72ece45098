/*
 * The example's activities: a view model and its page for Home and for Details, and the view
 * provider that hands the controller the view pool once it exists.
 */
using System.Reactive;
using System.Reactive.Linq;
using velneNex.Umbrella.Activities.ViewActivities;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Activities.ViewPooling;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Example
{
	/// <summary>
	/// Home shows a dynamic property (its title) and a command that opens Details.
	/// </summary>
	public class HomeViewModel : ViewModelBase
	{
		public HomeViewModel()
		{
			Build(vmb => vmb.Properties(pb => pb
				.Attach("Title", () => Observable.Return("Welcome home"))
				.AttachCommand<object, Unit>("ShowDetails", b => b
					.Execute(async ct => await ServiceLocator
						.GetInstance<IViewActivitiesController>()
						.Start(ct, new ViewActivityRequest("Details")))
					.Error(e => this.Log().Error("Details did not open.", e)))));
		}
	}

	public class DetailsViewModel : ViewModelBase
	{
	}

	public class HomePage : FrameworkElement
	{
	}

	public class DetailsPage : FrameworkElement
	{
	}

	/// <summary>
	/// The controller needs its view provider before the pool, which follows the controller, exists.
	/// </summary>
	public class PoolProvider : IViewProvider
	{
		public SelfLearningPredictiveViewPool Pool { get; set; }

		public Android.Views.View Get(LayoutViewInfos infos, int windowId) => Pool.Get(infos, windowId);

		public void Release(LayoutViewInfos infos, int windowId, Android.Views.View view) => Pool.Release(infos, windowId, view);

		public void Dispose() => Pool.Dispose();
	}
}
