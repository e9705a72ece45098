/*
 * Gives a view model a command provider that is stored in its volatile store under a fixed key and
 * is built from the view model's schedulers when first missing. The provider is given OnCreation,
 * which refuses calls made on the UI thread.
 */
using System;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class CommandProviderExtension
	{
		/// <summary>
		/// The command provider of the view model, made with its schedulers on first use.
		/// </summary>
		public static CommandProvider2 CommandProvider(this ViewModelBase viewModel)
		{
			return (CommandProvider2)((IViewModelExtensionSource)viewModel).VolatileStore.FindOrCreate(
				"ViewModel.CommandProvider",
				() => new CommandProvider2(viewModel.ServiceLocator.GetInstance<ISchedulers>(), OnCreation));
		}

		private static void OnCreation(string commandName)
		{
			// This throws only if CommandProvider2.AllowUIThreadCreation is false and the caller
			// is on the main dispatcher thread.
			if (!CommandProvider2.AllowUIThreadCreation && DesignTimeHelper.HasDispatcherAccess)
			{
				throw new UnauthorizedAccessException("The command '{0}' cannot be created on the UI thread.".InvariantCultureFormat(commandName));
			}
		}
	}
}
