/*
 * Outcome of a prerequisite: either completed or aborted.
 */
namespace velneNex.Umbrella.Presentation
{
	public enum PrerequisiteResult
	{
		Completed,
		Aborted
	}
}
