/*
 * Adds and removes handlers and raises events with arguments supplied by a factory; disposable.
 */
using System;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Events
{
	public interface IEventManager<in THandler, in TArgs> : IDisposable
	{
		void Add(THandler handler);
		void Remove(THandler handler);
		void Raise(Func<TArgs> args);
	}
}
