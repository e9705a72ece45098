/*
 * Returns providers from the factory only when tracing is enabled and a factory is set. Otherwise
 * it returns the shared null provider, which drops events.
 */
using System;

namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public static class Tracing
	{
		private static IEventProviderFactory _factory;
		private static bool _isEnabled;

		public static IEventProviderFactory Factory
		{
			get { return _factory; }
		}

		public static bool IsEnabled
		{
			get { return _isEnabled; }
		}

		public static IEventProvider Get(Guid provider)
		{
			if (Factory != null && IsEnabled)
			{
				return Factory.GetProvider(provider);
			}

			return NullEventProvider.Instance;
		}
	}
}
