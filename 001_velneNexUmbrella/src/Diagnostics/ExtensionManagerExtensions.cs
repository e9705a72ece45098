/*
 * Returns the first registered extension, in registration order, whose runtime type is assignable
 * to TExtension. When that yields nothing, the factory's result is registered with the manager,
 * which applies it to the target, and is then returned.
 */
using System;
using System.Linq;
using velneNex.Umbrella.Diagnostics;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Diagnostics
{
	public static class ExtensionManagerExtensions
	{
		public static TExtension FindOrCreateExtension<TExtension>(this IExtensionManager extensionManager, Func<TExtension> factory) where TExtension:IExtension
		{
		    var extension = extensionManager.GetRegisteredExtensions()
								.Where(registered => typeof (TExtension).IsAssignableFrom(registered.GetType()))
									.FirstOrDefault()
										.SelectOrDefault(x => (TExtension) x); 
			if(extension == null)
			{
				extension = factory();
				extensionManager.RegisterExtension(extension);
			}
			return extension;
		}
	}
}
