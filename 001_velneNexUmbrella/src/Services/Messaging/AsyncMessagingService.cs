using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Messaging;
using Windows.UI.Xaml;

namespace velneNex.Umbrella.Services.Messaging
{
	/// <summary>
	/// Shows a messaging view model in the view registered for its type, through a display strategy,
	/// until its controller completes or cancels it (a display which exits by itself cancels it).
	/// </summary>
	public class AsyncMessagingService : IAsyncMessagingService
	{
		private readonly SynchronizedDictionary<Type, Func<IMessagingViewModel, View>> _views = new SynchronizedDictionary<Type, Func<IMessagingViewModel, View>>();
		private readonly IScheduler _dispatcher;
		private readonly Func<View, IAsyncMessaginServiceDisplayStrategy> _displayStrategy;

		/// <summary>
		/// Creates a new service
		/// </summary>
		/// <param name="dispatcher">The UI thread, on which the views and their display are created</param>
		/// <param name="displayStrategy">Creates the display of a view</param>
		public AsyncMessagingService(IScheduler dispatcher, Func<View, IAsyncMessaginServiceDisplayStrategy> displayStrategy)
		{
			_dispatcher = dispatcher;
			_displayStrategy = displayStrategy;
		}

		/// <summary>
		/// Registers the view which shows the view models of a type
		/// </summary>
		/// <param name="factory">Creates the view of a view model (the service sets its DataContext)</param>
		public AsyncMessagingService Register<TViewModel, TView>(Func<TViewModel, TView> factory)
			where TViewModel : class, IMessagingViewModel
			where TView : View, IDataContextProvider
		{
			_views[typeof(TViewModel)] = viewModel =>
			{
				var view = factory((TViewModel)viewModel);
				view.DataContext = viewModel;
				return view;
			};

			return this;
		}

		public IAsyncValue<MessagingResult> ShowAsync(IMessagingViewModel viewModel)
			=> AsyncValue.FromTask(ct => Show(ct, viewModel));

		private async Task<MessagingResult> Show(CancellationToken ct, IMessagingViewModel viewModel)
		{
			if (!_views.TryGetValue(viewModel.GetType(), out var createView))
			{
				throw new InvalidOperationException($"No view is registered for '{viewModel.GetType().Name}'.");
			}

			var controller = new Controller();
			viewModel.Controller = controller;

			var display = await _dispatcher.Run(ct2 => Task.FromResult(_displayStrategy(createView(viewModel))), ct);
			using (display.ShowAndWaitForExit().Subscribe(_ => controller.Cancel(), controller.Fail))
			using (ct.Register(controller.Cancel))
			{
				return await controller.Result;
			}
		}

		private class Controller : IMessagingController
		{
			private readonly TaskCompletionSource<MessagingResult> _result = new TaskCompletionSource<MessagingResult>(TaskCreationOptions.RunContinuationsAsynchronously);

			public Task<MessagingResult> Result => _result.Task;

			public void Complete() => _result.TrySetResult(MessagingResult.Complete);

			public void Cancel() => _result.TrySetResult(MessagingResult.Cancel);

			public void Fail(Exception error) => _result.TrySetException(error);
		}
	}
}
