/*
 * Sets a name, then builds an activities group.
 */
namespace velneNex.Umbrella.Presentation.Activities.Building
{
	public interface IActivitiesGroupBuilder
	{
		string Name { set; }

		IActivitiesGroup Build();
	}
}
