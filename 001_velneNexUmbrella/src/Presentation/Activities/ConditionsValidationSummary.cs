/*
 * Aggregates per-condition validation results: the overall state is the highest numeric state
 * among them, and a single result compares by value on its name and state.
 */
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Activities
{
	public class ConditionsValidationSummary
	{
		public static ConditionsValidationSummary Empty = new ConditionsValidationSummary();

		public ConditionsValidationSummary(params ConditionValidationResult[] details)
		{
			Details = details;
		}

		/// <summary>
		/// Example: details whose states cast to 1 and 3 give the member valued 3; for Empty the
		/// result is what MaxOrDefault yields for no items.
		/// </summary>
		public ConditionValidationState GlobalState => (ConditionValidationState)Details.Select(result => (int)result.State).MaxOrDefault();

		public IEnumerable<ConditionValidationResult> Details { get; }
	}

	public class ConditionValidationResult
	{
		public ConditionValidationResult(string conditionName, ConditionValidationState state)
		{
			ConditionName = conditionName;
			State = state;
		}

		public string ConditionName { get; }
		public ConditionValidationState State { get; }

		public override bool Equals(object obj) => (obj is ConditionValidationResult comparedTo) && State == comparedTo.State && ConditionName == comparedTo.ConditionName;
		/// <summary>
		/// ConditionName must be non-null here, while Equals compares null names without error.
		/// </summary>
		public override int GetHashCode() => State.GetHashCode() ^ ConditionName.GetHashCode();
	}
}
