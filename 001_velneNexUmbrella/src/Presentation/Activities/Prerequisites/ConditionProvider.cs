/*
 * Implements IConditionProvider; neither the class nor the interface declares any member.
 */
namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
	public class ConditionProvider : IConditionProvider
	{
	}
}
