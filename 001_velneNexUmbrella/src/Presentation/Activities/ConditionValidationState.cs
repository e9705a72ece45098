namespace velneNex.Umbrella.Presentation.Activities
{
	public enum ConditionValidationState
	{
		/// <summary>
		/// Condition is valid, and all dependents activities can stay alive.
		/// </summary>
		Satisfied = 0x00,

		/// <summary>
		/// Condition is validating. Validation state is not certain yet, dependents activities should attend until we get a valid value.
		/// </summary>
		Validating = 0x01,

		/// <summary>
		/// Condition is no longer valid (in fact, the condition might be no longer available), dependents activities should stop!
		/// </summary>
		Lost = 0xff
	}
}
