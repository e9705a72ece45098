/*
 * Contract with a single parameterless Build step that returns nothing.
 */
namespace velneNex.Umbrella.Builder
{
	public interface IBuilder
	{
		void Build();
	}
}
