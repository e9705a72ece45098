namespace velneNex.Umbrella.Presentation
{
	using System;

	/// <summary>
	/// A command which runs an action, with no parameter.
	/// </summary>
	public class DelegateCommand : DelegateCommand<object>
	{
		public DelegateCommand(Action executeMethod)
			: base(_ => executeMethod())
		{
		}
	}
}
