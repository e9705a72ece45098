/*
 * Shows a message and completes, with a Unit value, when the display is exited.
 */
namespace velneNex.Umbrella.Views.Messaging
{
	using global::System;
	using global::System.Reactive;
	using global::System.Threading.Tasks;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;

	public interface IAsyncMessaginServiceDisplayStrategy
	{
		IAsyncValue<Unit> ShowAndWaitForExit();
	}
}
