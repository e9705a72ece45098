using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// An activity which is displayed as a view, bound to a view model.
	/// </summary>
	public interface IViewActivity : IActivity
	{
		/// <summary>
		/// Gets how many instances of this activity may run in a group.
		/// </summary>
		ActivityMultiplicity Multiplicity { get; }

		/// <summary>
		/// Gets the type of the view model of this activity.
		/// </summary>
		Type ViewModel { get; }

		/// <summary>
		/// Gets the activities this one depends on.
		/// </summary>
		IEnumerable<IViewActivity> Dependencies { get; }

		/// <summary>
		/// Indicates whether this is the home activity, which stays at the bottom of the stack.
		/// </summary>
		bool IsHome();

		/// <summary>
		/// Indicates whether this activity clears the others (but the home one) when it is started.
		/// </summary>
		bool IsTop();
	}
}
