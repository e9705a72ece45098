/*
 * Derives from IAsyncCommand2 and adds no member of its own.
 */
namespace velneNex.Umbrella.Client.Commands
{
	public interface IAsyncCommand3 : IAsyncCommand2
	{
	}
}
