using System;

namespace velneNex.Umbrella.Events
{
	/// <summary>
	/// An event manager of EventHandler{TArgs} handlers.
	/// </summary>
	public interface IEventManager<TArgs> : IEventManager<EventHandler<TArgs>, TArgs>
	{
	}
}
