using System;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	/// <summary>
	/// The view created by an <see cref="ILayoutable"/> to be laid out.
	/// </summary>
	public interface ILayoutableView : IDisposable
	{
		/// <summary>
		/// Gets the content of the view.
		/// </summary>
		Android.Views.View Content { get; }

		/// <summary>
		/// Sets the source of the state of this view in its layout.
		/// </summary>
		void SetState(IObservable<LayoutedState> state);
	}
}
