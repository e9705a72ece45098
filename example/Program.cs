/*
 * The one short example: sets the library up as an app does first, then uses it.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using Windows.UI.Core;

namespace velneNex.Umbrella.Example
{
	public static class Program
	{
		public static int Main()
		{
			// The application's service locator: the library resolves its services through it.
			var context = new ServiceLocatorContext(owner: null);
			var loggers = new DefaultLoggerRepository();
			context.Publish<ILoggerRepository>(loggers);
			ServiceLocator.SetLocatorProvider(() => context);

			// The schedulers: the default one, the UI thread on the main dispatcher, and the set
			// that view models and caches resolve.
			Schedulers.Provider = new DefaultSchedulersProvider(Scheduler.Default);
			context.Publish<IScheduler>(new DispatcherScheduler(CoreDispatcher.Main));
			var schedulers = new GenericSchedulers(e => LogManager.GetLogger("Example").Error("Unhandled", e));
			context.Publish<ISchedulers>(schedulers);

			// The default repository logs to the debug output: show it on the console.
			Trace.Listeners.Add(new ConsoleTraceListener());
			foreach (var logger in ((ILoggerRepository)loggers).Loggers)
			{
				logger.LogLevel = LogLevel.Debug;
			}
			var log = LogManager.GetLogger("Example");
			log.Info("The library is set up.");

			var answer = AsyncValue
				.DeferredStart(() => 6, schedulers.ThreadPool)
				.SelectValue(value => AsyncValue.FromTask(ct => System.Threading.Tasks.Task.FromResult(value * 7)))
				.Wait();

			log.Info("Async value: " + answer);
			Console.WriteLine("The answer is {0}", answer);
			return answer == 42 ? 0 : 1;
		}
	}
}
