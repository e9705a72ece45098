/*
 * The one short example: sets the library up as an app does first, then starts Home, shows its
 * title, opens Details with Home's command and goes back, printing the activity stack each time.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using velneNex.Umbrella.Patterns.Persistence;
using velneNex.Umbrella.Presentation.Activities;
using velneNex.Umbrella.Presentation.Activities.Building;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Services.Settings;
using velneNex.Umbrella.Views.Activities;
using velneNex.Umbrella.Views.Activities.Layouting;
using velneNex.Umbrella.Views.Activities.ViewPooling;
using velneNex.Umbrella.Views.Services.ViewPresenters;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace velneNex.Umbrella.Example
{
	public static class Program
	{
		public static async Task<int> Main()
		{
			// The application's service locator: the library resolves its services through it.
			var context = new ServiceLocatorContext(owner: null);
			context.Publish<ILoggerRepository>(new DefaultLoggerRepository());
			ServiceLocator.SetLocatorProvider(() => context);

			// The schedulers: the default one, the UI thread on the main dispatcher (UIThread.Current
			// resolves it), and the set that view models and commands resolve.
			Schedulers.Provider = new DefaultSchedulersProvider(Scheduler.Default);
			var uiThread = new DispatcherScheduler(CoreDispatcher.Main);
			context.Publish<IScheduler>(uiThread);
			context.Publish<ISchedulers>(new GenericSchedulers(e => LogManager.GetLogger("Example").Error("Unhandled", e)));
			ViewModelBaseConfiguration.RaiseViewEventsDefault = true;

			// The activities, the pages that show them in the window, and the controller that
			// stacks them; its view pool keeps what it learns in a settings service.
			var activities = new ActivityProvider();
			activities.Flow(fb => fb
				.AddStep(activities.Content<HomeViewModel>(b => b.IsHome = true, "Home"))
				.AddStep(activities.Content<DetailsViewModel>("Details")), "Main");
			var root = await OnUIThread(() => new Panel());
			await OnUIThread(() => Window.Current.Content = root);
			var presenter = new PanelViewPresenterAdapter(root, "Root", uiThread);
			var layouts = new LayoutRegistry()
				.RegisterPage<HomePage>(presenter, "Home")
				.RegisterPage<DetailsPage>(presenter, "Details");
			var views = new PoolProvider();
			var controller = new ViewActivitiesController(
				activities,
				new ActivityLauncher(context, TaskPoolScheduler.Default),
				new ViewModelFactory(context, (element, vm) => new GenericView(element, uiThread)),
				views,
				layouts,
				TaskPoolScheduler.Default);
			var settings = new SettingsService<string>(new InMemoryStorageSettingProvider(TaskPoolScheduler.Default), TaskPoolScheduler.Default);
			views.Pool = new SelfLearningPredictiveViewPool(
				() => controller,
				() => layouts,
				new SettingsDataPersister<string, ApplicationActivitiesData>(settings, "ViewPool"),
				TaskPoolScheduler.Default);
			context.Publish<IViewActivitiesController>(controller);

			// Home: its title is a dynamic property, its ShowDetails command opens Details.
			var home = await controller.Start(CancellationToken.None, new ViewActivityRequest("Home"));
			var ok = await ShowStack(controller, "Home");
			var homeViewModel = (ViewModelBase)await home.GetViewModel(CancellationToken.None);
			Console.WriteLine("Home's title: {0}", await Read(homeViewModel, "Title"));
			(await Read(homeViewModel, "ShowDetails") as ICommand)?.Execute(null);
			ok &= await ShowStack(controller, "Home", "Details");

			// Back to the previous activity.
			await controller.RestorePrevious(CancellationToken.None);
			ok &= await ShowStack(controller, "Home");

			Console.WriteLine(ok ? "Navigation reached every expected stack." : "Navigation did not reach the expected stack.");
			return ok ? 0 : 1;
		}

		/// <summary>
		/// Prints the stack of the window once it is the expected one, else the last one seen in ten seconds.
		/// </summary>
		private static async Task<bool> ShowStack(ViewActivitiesController controller, params string[] expected)
		{
			var last = new string[0];
			var reached = await controller.GetAndObserveStack(0)
				.Select(stack => last = stack.Stack.Select(instance => instance.Activity.Name).ToArray())
				.TakeUntil(Observable.Timer(TimeSpan.FromSeconds(10)))
				.Any(names => names.SequenceEqual(expected))
				.ToTask();
			Console.WriteLine("Stack: {0}{1}", string.Join(" > ", last), reached ? "" : " (expected " + string.Join(" > ", expected) + ")");
			return reached;
		}

		/// <summary>
		/// Reads a dynamic property of the view model once it has a value (it comes asynchronously).
		/// </summary>
		private static async Task<object> Read(ViewModelBase viewModel, string name)
		{
			for (var i = 0; i < 500 && viewModel[name] == null; i++)
			{
				await Task.Delay(20);
			}
			return viewModel[name];
		}

		private static Task<T> OnUIThread<T>(Func<T> func)
		{
			var result = default(T);
			return CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Normal, () => result = func()).AsTask().ContinueWith(_ => result);
		}
	}
}
