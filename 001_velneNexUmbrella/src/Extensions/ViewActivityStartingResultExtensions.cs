/*
 * Maps the result of starting a view activity to the launch mode used for its instance: a fresh
 * start gives New, and an instance already running gives Reuse or ReuseWithDifferentParameters
 * depending on its parameters.
 */
namespace velneNex.Umbrella.Extensions
{
	using System;
	using Presentation.Activities.ViewActivities;
	using Views.Activities;

	internal static class ViewActivityStartingResultExtensions
	{
		public static InstanceLaunchMode ToLaunchMode(this ViewActivityStartingResult result)
		{
			switch (result)
			{
				case ViewActivityStartingResult.Started:
					return InstanceLaunchMode.New;
				case ViewActivityStartingResult.AlreadyRunningWithSameParameters:
					return InstanceLaunchMode.Reuse;
				case ViewActivityStartingResult.AlreadyRunningWithDifferentParameters:
					return InstanceLaunchMode.ReuseWithDifferentParameters;
				// Aborted has no launch mode, so callers must check for it before converting.
				case ViewActivityStartingResult.Aborted:
					throw new ArgumentOutOfRangeException("result", "Cannot convert Aborted to a activity launch mode. You have to handle this case specifically.");
				default:
					throw new NotSupportedException("Unknown result " + result);
			}
		}
	}
}
