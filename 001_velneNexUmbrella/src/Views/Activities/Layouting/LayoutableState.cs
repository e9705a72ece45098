/*
 * Flag states of a layoutable; Default and Valid share the value 1.
 */
namespace velneNex.Umbrella.Views.Activities.Layouting
{
	using System;

	[Flags]
	public enum LayoutableState
	{
		Default = 1 << 0,
		Valid = 1 << 0,
		Idle = 1 << 1,
	}
}
