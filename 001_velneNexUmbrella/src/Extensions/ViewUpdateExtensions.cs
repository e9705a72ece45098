namespace velneNex.Umbrella.Extensions
{
	using System;
	using System.Linq;

	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Presentation.Activities.ViewActivities;
	using velneNex.Umbrella.Views.Activities;
	using velneNex.Umbrella.Views.Services.ViewPresenters;

	/// <summary>
	/// This class provides some extensions methods for <see cref="IViewUpdate"/>.
	/// </summary>
	public static class ViewUpdateExtensions
	{
		/// <summary>
		/// Merges the provided view updates, and distinct them.
		/// </summary>
		/// <param name="first">The first view update.</param>
		/// <param name="second">The second view update.</param>
		/// <returns>A <see cref="IViewUpdate"/> object representing the merged view updates.</returns>
		/// <exception cref="System.InvalidOperationException">Cannot merge two view updates which have an instance configured</exception>
		public static IViewUpdate Merge(this IViewUpdate first, IViewUpdate second)
		{
			if (first.Instance != null && second.Instance != null)
			{
				throw new InvalidOperationException("Cannot merge two view updates which have an instance configured");
			}

			var source = first.Instance == null ? second : first;
			var toRemove = first.ToRemove.Concat(second.ToRemove).Except(source.Instance).Distinct().ToArray();
			return source.WithToRemove(toRemove);
		}

		public static IViewUpdate WithToRemove(this IViewUpdate update, IViewActivityInstance[] toRemove)
		{
			return new ViewUpdate(update)
			{
				ToRemove = toRemove
			};
		}
	}
}
