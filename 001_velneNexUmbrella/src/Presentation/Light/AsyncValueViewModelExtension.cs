/*
 * Gives each view model one lazily built AsyncValueViewModelProvider. The first call builds it
 * through FindOrCreateExtension, sets its default schedulers from the view model's ISchedulers,
 * and ties its disposal to the view model's subscriptions. Later calls return the stored provider.
 */
using System.Reactive.Subjects;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class AsyncValueViewModelExtension
	{
		public static AsyncValueViewModelProvider AsyncValueViewModelProvider(this ViewModelBase viewModel)
		{
			return ((IViewModelExtensionProvider)viewModel).FindOrCreateExtension(() => BuildProvider(viewModel));
		}

		private static AsyncValueViewModelProvider BuildProvider(ViewModelBase viewModel)
		{
			var provider = new AsyncValueViewModelProvider(viewModel);
			provider.DefaultSchedulers = viewModel.ServiceLocator.GetInstance<ISchedulers>();
			provider.DisposeWith(viewModel.Subscriptions);

			// Every provider built here, for any view model, is pushed into the one static
			// subject.
			_createdProviders.OnNext(provider);

			return provider;
		}

		private static Subject<AsyncValueViewModelProvider> _createdProviders = new Subject<AsyncValueViewModelProvider>();
	}
}
