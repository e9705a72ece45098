/*
 * Configures a synchronous command with an execute action and an error action, then builds an
 * ICommand.
 */
using System;
using System.Windows.Input;
using velneNex.Umbrella.Extensions;


namespace velneNex.Umbrella.Client.Commands
{
	public interface ICommandBuilder2<TParam>
	{
		Action<TParam> ExecuteMethod { set; }
		Action<Exception> ErrorMethod { set; }

		ICommand Build();
	}
}
