/*
 * Exposes, read-only, the context of the object that provides it.
 */
namespace velneNex.Umbrella.Context
{
	public interface IContextProvider
	{
		IContext Context { get; }
	}
}
