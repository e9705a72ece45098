/*
 * Builds an activity: set its name, add prerequisites and conditions, register actions taking the
 * activity, then call Build.
 */
using System;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities.Building
{
	public interface IActivityBuilder
	{
		string Name { set; }

		IConditionProvider Conditions { get; }

		void AddPrerequisite(IActivityPrerequisite prerequisite);
		void AppendBuild(Action<IActivity> action);
		
		IActivity Build();
	}
}
