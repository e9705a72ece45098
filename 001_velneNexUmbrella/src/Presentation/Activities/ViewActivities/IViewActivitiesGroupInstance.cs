using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A running instance of a group of view activities.
	/// </summary>
	public interface IViewActivitiesGroupInstance
	{
		/// <summary>
		/// Gets the group of this instance.
		/// </summary>
		IViewActivitiesGroup Group { get; }

		/// <summary>
		/// Gets the completion of this instance.
		/// </summary>
		ICompletion Completion { get; }

		/// <summary>
		/// Completes the group with the given return value.
		/// </summary>
		Task Complete(CancellationToken ct, object returnValue = null);

		/// <summary>
		/// Aborts the group.
		/// </summary>
		Task Abort(CancellationToken ct);
	}
}
