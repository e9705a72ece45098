namespace velneNex.Umbrella.Extensions
{
	using Views.Activities.Layouting;
	using Views.Services.ViewPresenters;

	public static class ViewPresenterExtensions
	{

		/// <summary>
		/// Gets a <see cref="ILayout"/> which expose a single view
		/// </summary>
		/// <param name="presenter">The view presenter as root view.</param>
		/// <param name="name">The name by which the layout is known.</param>
		public static ILayout AsSingleViewLayout(this IViewPresenter presenter, string name = null)
			=> new Views.Activities.Layouts.SingleViewLayout(presenter, name);
	}
}
