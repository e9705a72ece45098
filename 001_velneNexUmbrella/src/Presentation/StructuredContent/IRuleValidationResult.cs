/*
 * The outcome of one rule: its level and its message.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent
{
	public interface IRuleValidationResult
	{
		RuleResultLevel Level { get; }

		string Message { get; }
	}
}
