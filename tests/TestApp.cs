extern alias CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Concurrency;
using Microsoft.Practices.Unity;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Patterns.Serialization;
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
			velneNex.Umbrella.Presentation.Light.ViewModelBaseConfiguration.RaiseViewEventsDefault = true;
			velneNex.Umbrella.Conversion.ConversionExtensionsExtensions.RegisterFallbackStrategy<velneNex.Umbrella.Conversion.PrimitiveConversionStrategy>(velneNex.Umbrella.Extensions.ConversionExtensions.Extensions);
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

	/// <summary>
	/// A service locator over a Unity container, which resolves services by name too.
	/// </summary>
	public class UnityLocator : CommonServiceLocator::Microsoft.Practices.ServiceLocation.ServiceLocatorImplBase
	{
		public UnityLocator(IUnityContainer container)
		{
			Container = container;
			container.RegisterInstance<IUnityContainer>(container);
		}

		public IUnityContainer Container { get; private set; }

		protected override object DoGetInstance(Type serviceType, string key) => Container.Resolve(serviceType, key);

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => Container.ResolveAll(serviceType);
	}

	/// <summary>
	/// The serializer that the application hands in: JSON.
	/// </summary>
	public class JsonSerializer : ISerializer
	{
		public T Deserialize<T>(Stream stream) => System.Text.Json.JsonSerializer.Deserialize<T>(stream);

		public Stream Serialize<T>(T instance) => new MemoryStream(System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(instance));
	}
}
