using System.Collections.Generic;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	/// <summary>
	/// The repository of the layouts of the activities.
	/// </summary>
	public interface ILayoutRegistry
	{
		/// <summary>
		/// Gets the layout in which the given activity is displayed (throws if there is none).
		/// </summary>
		LayoutInfos GetLayout(string activity);

		/// <summary>
		/// Gets all the registered layouts.
		/// </summary>
		IEnumerable<LayoutInfos> GetLayouts();
	}
}
