/*
 * Carries a validity verdict fixed at construction, plus settable collections of linked activities
 * and invalid instances that callers fill in afterwards.
 */
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public class InstanceValidationResult
	{
		public InstanceValidationResult(InstanceValidity validity)
		{
			Validity = validity;
		}
		public InstanceValidity Validity { get; }
		public IEnumerable<IViewActivity> LinkedActivities { get; set; }
		public IEnumerable<IViewActivityInstance> InvalidInstances { get; set; }
	}
}
