using System;
using System.Reactive.Concurrency;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Context;
using Windows.UI.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace velneNex.Umbrella.Tests
{
	/// <summary>
	/// Sets the library up as an application does: the service locator, the UI thread scheduler on
	/// the main dispatcher, the default schedulers.
	/// </summary>
	public static class TestApp
	{
		public static readonly ServiceLocatorContext Context = new ServiceLocatorContext(typeof(TestApp));

		public static readonly IScheduler UIThread = new DispatcherScheduler(CoreDispatcher.Main);

		static TestApp()
		{
			Context.Publish(UIThread);
			ServiceLocator.SetLocatorProvider(() => Context);
			Schedulers.Provider = new DefaultSchedulersProvider(Scheduler.Default);
			Context.Publish<ISchedulers>(new GenericSchedulers(e => { }));
		}

		public static void Setup()
		{
			ServiceLocator.SetLocatorProvider(() => Context);
		}

		/// <summary>
		/// Runs the function on the UI thread and waits for its result.
		/// </summary>
		public static T OnUIThread<T>(Func<T> func)
		{
			var result = default(T);
			CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Normal, () => result = func()).AsTask().Wait();
			return result;
		}
	}
}
