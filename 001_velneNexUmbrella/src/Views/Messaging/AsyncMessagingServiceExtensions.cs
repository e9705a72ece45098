/*
 * Registers a view model type with a view type, using a factory that ignores its argument and
 * builds a new TView through its parameterless constructor, then returns the service for chaining.
 */
namespace velneNex.Umbrella.Views.Messaging
{
	using Android.Views;
	using velneNex.Umbrella.Services.Messaging;
	using System;
	using System.Runtime.CompilerServices;
	using Windows.UI.Xaml;

	public static class AsyncMessagingServiceExtensions
	{
		public static AsyncMessagingService Register<TViewModel, TView>(this AsyncMessagingService service) where TViewModel : class, IMessagingViewModel where TView : View, IDataContextProvider, new()
		{
			service.Register<TViewModel, TView>(_ => Activator.CreateInstance<TView>());
			return service;
		}
	}
}
