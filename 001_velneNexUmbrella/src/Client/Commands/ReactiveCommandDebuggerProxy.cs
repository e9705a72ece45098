using System.Windows.Input;

namespace velneNex.Umbrella.Client.Commands
{
	/// <summary>
	/// What the debugger shows of a command.
	/// </summary>
	internal class ReactiveCommandDebuggerProxy
	{
		private readonly ICommand _command;

		public ReactiveCommandDebuggerProxy(ICommand command)
		{
			_command = command;
		}

		public bool CanExecute
		{
			get { return _command.CanExecute(null); }
		}
	}
}
