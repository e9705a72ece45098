namespace velneNex.Umbrella.Views.Messaging
{
	using Annotations;
	using Transitions;
	using global::System;
	using global::System.Reactive;
	using global::System.Threading.Tasks;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;
	using DP = global::Windows.UI.Xaml.DependencyProperty;

	public interface IAsyncMessaginServiceDisplayStrategy
	{
		IAsyncValue<Unit> ShowAndWaitForExit();
	}
}
