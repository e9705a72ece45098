using System.Windows.Input;

namespace velneNex.Umbrella.Client.Commands
{
	/// <summary>
	/// A command whose execution runs asynchronously.
	/// </summary>
	public interface IAsyncCommand2 : ICommand
	{
	}
}
