using System;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Observables;

namespace velneNex.Umbrella.Events
{
	/// <summary>
	/// Defines an event manager for EventHandler{TArgs} events.
	/// </summary>
	/// <typeparam name="TArgs">The type of the event's argument to manage.</typeparam>
	public class EventManager<TArgs> : EventManager<EventHandler<TArgs>, TArgs>, IEventManager<TArgs>
	{
		public EventManager(object owner, bool serialRaise = false)
		    : base(owner, h => h.Invoke, serialRaise)
		{
		}
	}
}
