using System;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	/// <summary>
	/// Lays out the views of the activities.
	/// </summary>
	public interface ILayout
	{
		/// <summary>
		/// Gets the name of this layout.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Makes the given views the visible ones of this layout.
		/// </summary>
		Task MakeVisible(CancellationToken ct, ILayoutable main, params ILayoutable[] additionalViews);

		/// <summary>
		/// Removes all the views of this layout.
		/// </summary>
		Task Clear(CancellationToken ct, bool usePageTransitions = true);

		/// <summary>
		/// Gets the views laid out by this layout, and observes their changes.
		/// </summary>
		IObservable<Layouted[]> GetAndObserveLayouted();
	}
}
