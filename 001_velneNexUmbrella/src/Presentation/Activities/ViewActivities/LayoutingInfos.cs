using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public class LayoutingInfos
	{
		public LayoutingInfos(string presenter, string layout, string region)
		{
			Presenter = presenter;
			Layout = layout;
			Region = region;
		}

		/// <summary>
		/// Gets the logical name of the presenter on which this activity will be displayed.
		/// </summary>
		/// <remarks>You can find logical name of all available presenters in PresentationController.</remarks>
		public string Presenter { get; }

		/// <summary>
		/// Gets the logical name of the layout in which view model of this activity will be displayed.
		/// </summary>
		/// <remarks>You can find logical name of all available layouts in IShellModel.Layouts</remarks>
		public string Layout { get; }

		/// <summary>
		/// Gets the logical name of the region in which view model of this activity will be displayed.
		/// </summary>
		/// <remarks>You can find logical name of all available regions in IShellModel.Regions</remarks>
		public string Region { get; }

		public override string ToString() => "{0} / {1} / {2}".InvariantCultureFormat(Presenter, Layout, Region);
	}
}
