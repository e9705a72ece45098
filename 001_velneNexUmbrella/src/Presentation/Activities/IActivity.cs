/*
 * Read-only view of an activity: its name and the prerequisites attached to it.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities
{
	public interface IActivity
	{
		string Name { get; }

		IEnumerable<IActivityPrerequisite> Prerequisites { get; }
	}
}
