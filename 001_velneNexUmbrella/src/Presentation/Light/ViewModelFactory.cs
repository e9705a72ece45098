/*
 * Creates view models by type and binds them to views. CreateAndBind instantiates the view model,
 * attaches parameters, registers extensions, applies the accumulated builder chain and then the
 * caller's extra action, injects a service locator, and schedules view binding without awaiting
 * it. BindView resolves the view, wraps it with the supplied factory, hands it to the view model
 * and sets the element's DataContext on the view's dispatcher. AppendViewModelBuilder grows the
 * builder chain, which is shared state on the factory.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Presentation.Light
{
	public class ViewModelFactory : IViewModelFactory
	{
		public ViewModelFactory(IServiceLocator defaultServiceLocator, Func<IFrameworkElement, ViewModelBase, IView> viewFactory)
		{
			_defaultServiceLocator = defaultServiceLocator;
			_viewFactory = viewFactory.Validation().NotNull(nameof(viewFactory));
		}

		public async Task<ViewModelBase> CreateAndBind(CancellationToken ct, Type type, FuncAsync<Android.Views.View> viewProvider, IServiceLocator serviceLocator = null, IDictionary<string, object> parameters = null, Action<IViewModelBuilder> extraBuildAction = null)
		{
			var viewModel = (ViewModelBase)Activator.CreateInstance(type);

			Performance.Measure("AttachNavigationParameters", () => viewModel.AttachParameters(parameters));

			Performance.Measure("RegisterExtBuilder", () =>
				viewModel.RegisterExtensionBuilder(RegisterExtensions)
			);

			Performance.Measure("AppendBuilder", () =>
				viewModel.Build(_builderSelector)
			);

			Performance.Measure("ExtraBuilder", () =>
				viewModel.Build(b =>
				{
					extraBuildAction?.Invoke(b);
					return b;
				})
			);

			// Falls back to the locator given to the constructor when none is passed.
			Performance.Measure("Inject", () => (viewModel.ServiceLocator = serviceLocator ?? _defaultServiceLocator));

			// As the View will be bound quickly, we don't await the end of the bind.
			Schedulers
				.Default
				.ScheduleTask(async (ct2, _) => await BindView(ct2, viewModel, viewProvider))
				.DisposeWith(viewModel.Subscriptions);

			return viewModel;
		}

		public void AppendViewModelBuilder(Func<IViewModelBuilder, IViewModelBuilder> builderSelector)
		{
			// Captured before reassignment so the new selector wraps the old one. For example,
			// appending A and then B yields b => B(A(b)), so later selectors run last.
			var existingSelector = _builderSelector;

			_builderSelector = b => builderSelector(existingSelector(b));
		}

		private void RegisterExtensions(ViewModelBase viewModel)
		{
			_extensionBuilders.ForEach(builder => builder(viewModel));
		}

		private async Task BindView(CancellationToken ct, ViewModelBase viewModel, FuncAsync<Android.Views.View> viewProvider)
		{
			var view = await viewProvider(ct);
			// A view that is not a framework element cannot take a DataContext, so binding fails
			// with a message naming the view model and the actual view type.
			if (!(view is IFrameworkElement element))
			{
				throw new InvalidOperationException("Root element of view for ViewModel'{0}' must be an {1} (actual: '{2}')".InvariantCultureFormat(
					viewModel.GetType().Name,
					"_FrameworkElement",
					view.GetType().Name
				));
			}

			var wrappedView = _viewFactory(element, viewModel);
			viewModel.SetView(wrappedView);
			// DataContext is assigned on the view's dispatcher after SetView, so the view model
			// already holds its view before it becomes the element's DataContext.
			await wrappedView.Dispatcher.Run<object>(async _ => element.DataContext = viewModel, ct);
		}

		private readonly IServiceLocator _defaultServiceLocator;
		private readonly Func<IFrameworkElement, ViewModelBase, IView> _viewFactory;
		private readonly List<Func<ViewModelBase, IViewModelExtension>> _extensionBuilders = new List<Func<ViewModelBase, IViewModelExtension>>();
		private Func<IViewModelBuilder, IViewModelBuilder> _builderSelector
			= b => b;
	}
}
