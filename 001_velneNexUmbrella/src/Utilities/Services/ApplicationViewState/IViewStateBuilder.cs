using System;
using System.Drawing;

namespace velneNex.Umbrella.Utilities.Services.ApplicationViewState
{
	/// <summary>
	/// Sets the conditions on the screen size under which a view state applies.
	/// </summary>
	public interface IViewStateBuilder
	{
		/// <summary>
		/// Adds a condition on the screen size (in dp): the state applies when all its conditions are met.
		/// </summary>
		IViewStateBuilder AddCondition(Func<Size, bool> condition);
	}
}
