using System;

namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
	/// <summary>
	/// Validates a condition of a running activity.
	/// </summary>
	public interface IConditionValidator
	{
		/// <summary>
		/// Gets the current validation result of the condition and observes its changes.
		/// </summary>
		/// <param name="getAndObserveCanRestore">Tells whether a lost condition may be restored.</param>
		IObservable<ConditionValidationResult> Validate(IObservable<bool> getAndObserveCanRestore);
	}
}
