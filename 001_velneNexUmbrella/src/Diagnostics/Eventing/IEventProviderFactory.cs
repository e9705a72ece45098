/*
 * Event providers, obtained from a factory by GUID, report whether they are enabled and write
 * descriptor-tagged events with payload data.
 */
using System;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public interface IEventProvider
	{
		Boolean IsEnabled { get; }

		Boolean WriteEvent(EventDescriptor eventDescriptor, params object[] data);
	}

	public interface IEventProviderFactory
	{
		IEventProvider GetProvider(Guid provider);
	}
}
