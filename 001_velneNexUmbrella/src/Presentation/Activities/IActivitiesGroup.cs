/*
 * A named group of activities that exposes only its name.
 */
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities
{
	public interface IActivitiesGroup
	{
		string Name { get; }
	}
}
