namespace velneNex.Umbrella.Presentation.StructuredContent
{
	/// <summary>
	/// The outcome of a rule; the worst is the highest, so callers take the max.
	/// </summary>
	public enum RuleResultLevel
	{
		NotEvaluated,
		Success,
		Warning,
		Error
	}
}
