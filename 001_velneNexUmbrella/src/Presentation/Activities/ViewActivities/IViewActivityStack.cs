using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// A snapshot of the view activities instances of all windows.
	/// </summary>
	public interface IViewActivityStack
	{
		/// <summary>
		/// Gets the identifier of the default window.
		/// </summary>
		int? DefaultWindow { get; }

		/// <summary>
		/// Gets the stack of the default window.
		/// </summary>
		IEnumerable<IViewActivityInstance> Stack { get; }

		/// <summary>
		/// Gets the active instances of the default window.
		/// </summary>
		IEnumerable<IViewActivityInstance> Actives { get; }

		/// <summary>
		/// Gets the visible instances of the default window.
		/// </summary>
		IEnumerable<IViewActivityInstance> Visibles { get; }

		/// <summary>
		/// Gets the stack of all windows.
		/// </summary>
		IEnumerable<IViewActivityInstance> GlobalStack { get; }

		/// <summary>
		/// Gets the active instances of all windows.
		/// </summary>
		IEnumerable<IViewActivityInstance> GlobalActives { get; }

		/// <summary>
		/// Gets the visible instances of all windows.
		/// </summary>
		IEnumerable<IViewActivityInstance> GlobalVisibles { get; }
	}
}
