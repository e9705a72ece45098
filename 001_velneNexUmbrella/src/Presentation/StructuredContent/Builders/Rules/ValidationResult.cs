/*
 * Carries one rule outcome as a level and an optional message, both fixed at construction.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders.Rules
{
	internal class ValidationResult : IRuleValidationResult
	{
		/// <summary>
		/// Shared instance with a null message, used to mark a result as cleared.
		/// </summary>
		internal static readonly IRuleValidationResult NotEvaluatedResult = new ValidationResult(RuleResultLevel.NotEvaluated, null);

		internal ValidationResult(RuleResultLevel level, string message = null)
		{
			Message = message;
			Level = level;
		}

		public RuleResultLevel Level
		{
			get;
			private set;
		}

		public string Message
		{
			get;
			private set;
		}
	}
}
