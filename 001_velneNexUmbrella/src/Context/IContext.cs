/*
 * Contexts form a chain through a Parent link that can be changed.
 */
namespace velneNex.Umbrella.Context
{
	public interface IContext
	{
		IContext Parent { get; set; }
	}
}
