/*
 * Keeps a locked list of distinct handlers, each with the synchronization context that was current
 * when it was added, and raises each handler on its own context with the owner as sender. A handler
 * added with no context is called at once. In serial mode a raise that has not yet reached a
 * handler is dropped when a newer raise comes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace velneNex.Umbrella.Events
{
	public class EventManager<THandler, TArgs> : IEventManager<THandler, TArgs>
	{
		private readonly List<KeyValuePair<THandler, SynchronizationContext>> _handlers = new List<KeyValuePair<THandler, SynchronizationContext>>();
		private readonly object _owner;
		private readonly Func<THandler, Action<object, TArgs>> _raiseMethod;
		private readonly bool _serialRaise;
		private readonly bool _invokeImmediatlyIfSameSynchronizationContext;

		private int _lastRaise;
		private bool _isDisposed;

		public EventManager(object owner, Func<THandler, Action<object, TArgs>> raiseMethod, bool serialRaise = false, bool invokeImmediatlyIfSameSynchronizationContext = false)
		{
			_owner = owner;
			_raiseMethod = raiseMethod;
			_serialRaise = serialRaise;
			_invokeImmediatlyIfSameSynchronizationContext = invokeImmediatlyIfSameSynchronizationContext;
		}

		public void Add(THandler handler)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException("EventManager");
			}

			lock (_handlers)
			{
				if (_handlers.All(h => !Equals(h.Key, handler)))
				{
					_handlers.Add(new KeyValuePair<THandler, SynchronizationContext>(handler, SynchronizationContext.Current));
				}
			}
		}

		public void Remove(THandler handler)
		{
			lock (_handlers)
			{
				_handlers.RemoveAll(h => Equals(h.Key, handler));
			}
		}

		public void Raise(Func<TArgs> argsFactory)
		{
			KeyValuePair<THandler, SynchronizationContext>[] handlers;
			lock (_handlers)
			{
				handlers = _handlers.ToArray();
			}

			if (handlers.Length == 0)
			{
				return;
			}

			var args = argsFactory();
			var raise = Interlocked.Increment(ref _lastRaise);

			foreach (var handler in handlers)
			{
				var context = handler.Value;
				Action invoke = () =>
				{
					if (!_serialRaise || raise == _lastRaise)
					{
						_raiseMethod(handler.Key)(_owner, args);
					}
				};

				if (context == null || (_invokeImmediatlyIfSameSynchronizationContext && context == SynchronizationContext.Current))
				{
					invoke();
				}
				else
				{
					context.Post(_ => invoke(), null);
				}
			}
		}

		public void Dispose()
		{
			_isDisposed = true;
			lock (_handlers)
			{
				_handlers.Clear();
			}
		}
	}
}
