namespace velneNex.Umbrella.Presentation.StructuredContent
{
	/// <summary>
	/// When a rule validates: on each change, on changes throttled, or only when asked.
	/// </summary>
	public enum RuleOperationMode
	{
		Automatic,
		Throttled,
		Manual
	}
}
