/*
 * Direction of a view transition.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	public enum TransitionDirection
	{
		Unknown,
		Forward,
		Backward,
		Stay,
	}
}
