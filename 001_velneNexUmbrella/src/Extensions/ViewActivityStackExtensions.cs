namespace velneNex.Umbrella.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using velneNex.Umbrella.Presentation.Activities.ViewActivities;

	/// <summary>
	/// This class provides a set of extensions methods on <see cref="IViewActivityStack"/>.
	/// </summary>
	public static class ViewActivityStackExtensions
	{
		public static IEnumerable<IViewActivityInstance> GetStack(this IViewActivityStack activityStack, int windowId)
			=> activityStack.GlobalStack.Where(instance => instance.View?.WindowId == windowId);

		/// <summary>
		/// Gets the visible activities in a given window.
		/// </summary>
		/// <param name="activityStack">The global activity stack.</param>
		/// <param name="windowId">THe window in which the returned activities are visible.</param>
		/// <returns>A enumerable of <see cref="IViewActivityInstance"/> that are marked as visible in the selected window.</returns>
		public static IEnumerable<IViewActivityInstance> GetVisibles(this IViewActivityStack activityStack, int windowId)
			=> activityStack.GlobalVisibles.Where(instance => instance.View?.WindowId == windowId);

		/// <summary>
		/// Gets the active activities in a given window.
		/// </summary>
		/// <param name="activityStack">The global activity stack.</param>
		/// <param name="windowId">THe window in which the returned activities are active.</param>
		/// <returns>A enumerable of <see cref="IViewActivityInstance"/> that are marked as active in the selected window.</returns>
		public static IEnumerable<IViewActivityInstance> GetActives(this IViewActivityStack activityStack, int windowId)
			=> activityStack.GlobalActives.Where(instance => instance.View?.WindowId == windowId);

		public static bool IsVisible(this IViewActivityStack stack, string activity)
			=> stack.GlobalVisibles.Any(instance => activity.Equals(instance.Activity.Name, StringComparison.OrdinalIgnoreCase));

		public static bool HasPrevious(this IViewActivityStack activityStack, int? windowId = null)
		{
			var stack = activityStack.GetStack(windowId ?? activityStack.DefaultWindow ?? 0);
			var actives = activityStack.GetActives(windowId ?? activityStack.DefaultWindow ?? 0);
			return stack.Except(actives).Any();
		}
	}
}
