using System;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// The state of a view which has been laid out.
	/// </summary>
	[Flags]
	public enum LayoutedState
	{
		None = 0,

		/// <summary>
		/// The view is visible.
		/// </summary>
		Visible = 1 << 0,

		/// <summary>
		/// The view is visible but cannot be used (covered, or being destroyed).
		/// </summary>
		Locked = 1 << 1,

		/// <summary>
		/// The view is the main one of its region.
		/// </summary>
		Primary = 1 << 2,

		/// <summary>
		/// The view is obfuscated.
		/// </summary>
		Obfuscated = 1 << 3,
	}
}
