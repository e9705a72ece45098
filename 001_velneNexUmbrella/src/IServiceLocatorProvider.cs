/*
 * Exposes an IServiceLocator from the Common Service Locator library.
 */
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella
{
	public interface IServiceLocatorProvider
	{
		IServiceLocator ServiceLocator { get; }
	}
}
