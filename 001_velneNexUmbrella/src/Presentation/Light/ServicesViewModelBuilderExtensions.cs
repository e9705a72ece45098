/*
 * Lets a view-model builder pull services from the owner's service locator. Services defers the
 * caller's resolution callback until the builder runs its dependencies. ServiceReferenceBuilder
 * either resolves a service at once into an out variable, or hands back an accessor that resolves
 * on first use and then caches the result.
 */
using System;
using Microsoft.Practices.ServiceLocation;
using System.Runtime.CompilerServices;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class ServicesViewModelBuilderExtensions
	{
		public static T Services<T>(this T builder, Func<IServiceReferenceBuilder, IServiceReferenceBuilder> serviceBuilder) where T : IViewModelBuilder
		{
			if (serviceBuilder == null)
			{
				// Checked right away, so a missing callback fails at configuration time rather
				// than at build time.
				throw new ArgumentNullException("serviceBuilder");
			}

			// The owner serves as the service locator provider, and its locator is read here, when
			// Services is called, not when the callback later runs.
			var sBuilder = new ServiceReferenceBuilder(builder.Owner);

			builder.RegisterBuildDependency(() => serviceBuilder(sBuilder), true);

			return builder;
		}

		private class ServiceReferenceBuilder : IServiceReferenceBuilder
		{
			private readonly IServiceLocator _serviceLocator;

			internal ServiceReferenceBuilder(IServiceLocatorProvider serviceLocatorProvider)
			{
				_serviceLocator = serviceLocatorProvider.ServiceLocator;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public IServiceReferenceBuilder Resolve<T>(out T fieldSetter, string name = null) where T : class
			{
				// A null name resolves the unnamed registration, and any other name resolves the
				// named one.
				fieldSetter = name == null ? _serviceLocator.GetInstance<T>() : _serviceLocator.GetInstance<T>(name);

				return this;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public IServiceReferenceBuilder Resolve<T>(out Func<T> lazyFieldSetter, string name = null) where T : class
			{
				// The captured local caches the service: the first call resolves and stores it,
				// and later calls return the stored instance. If the locator returns null, the
				// next call tries again.
				T service = null;

				if (name == null)
				{
					lazyFieldSetter = () => service ?? (service = _serviceLocator.GetInstance<T>());
				}
				else
				{
					lazyFieldSetter = () => service ?? (service = _serviceLocator.GetInstance<T>(name));
				}

				return this;
			}
		}
	}
}
