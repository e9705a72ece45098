namespace velneNex.Umbrella.Presentation.Activities
{
	public static class ConditionState
	{
		/// <summary>
		/// From this state on, the conditions of an activity are no longer validated.
		/// </summary>
		public const ConditionValidationState Completed = ConditionValidationState.Lost;
	}
}
