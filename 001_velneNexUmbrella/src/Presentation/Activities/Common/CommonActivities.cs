/*
 * Adds a Diagnostics() extension to IActivityProvider that wraps the provider in a
 * DiagnosticActivities object; each of its methods asks that provider for a content view activity
 * bound to one particular view model type.
 */
using System.Runtime.CompilerServices;
using velneNex.Umbrella.Presentation.Activities.Building;
using velneNex.Umbrella.Presentation.Activities.Common.Diagnostics;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Presentation.Activities.Common
{
	public static class CommonActivities
	{
		public static DiagnosticActivities Diagnostics(this IActivityProvider provider)
			=> new DiagnosticActivities(provider);
	}

	public class DiagnosticActivities
	{
		private readonly IActivityProvider _provider;

		internal DiagnosticActivities(IActivityProvider provider)
		{
			this._provider = provider;
		}

		/// <summary>
		/// The name defaults to the calling member's name, so a property wrapping this call passes
		/// its own name to the provider.
		/// </summary>
		public IViewActivity ViewActivitiesController([CallerMemberName]string name = null)
			=> this._provider.Content<ViewActivitiesControllerViewModel>(name);

		public IViewActivity ViewPool([CallerMemberName]string name = null)
			=> this._provider.Content<SelfLearningPredictiveViewPoolViewModel>(name);
	}
}
