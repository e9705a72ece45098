/*
 * Pools reusable elements: GetElement hands out a Registration wrapping a pooled or newly built
 * element. Disposing that Registration runs an optional callback, then returns the element to the
 * pool or, when the pool is at capacity, disposes it. Dispose on the pool disposes only elements
 * currently stored in it.
 */
namespace velneNex.Umbrella.Collections
{
	using System;
	using System.Collections.Generic;
	using velneNex.Umbrella.Extensions;

	public class ObjectPool<TElement> : IDisposable
	{
		private readonly Stack<TElement> _elementsPool = new Stack<TElement>();
		private readonly Func<TElement> _builder;
		/// <summary>
		/// Null means no capacity limit.
		/// </summary>
		private readonly int? _maxElements;

		public ObjectPool(Func<TElement> builder, int? maxElements = null)
		{
			builder.Validation().NotNull("builder");

			this._builder = builder;
			this._maxElements = maxElements;
		}

		public class Registration : IDisposable
		{
			private readonly Action _disposeAction;
			public static implicit operator TElement(Registration proxy)
			{
				return proxy.Element;
			}

			public TElement Element { get; private set; }

			internal Registration(TElement element, Action disposeAction)
			{
				this._disposeAction = disposeAction;
				Element = element;
			}

			public void Dispose()
			{
				if (_disposeAction != null)
				{
					_disposeAction();
				}
			}
		}

		public Registration GetElement(Action<TElement> disposeAction = null)
		{
			TElement element;
			if (_elementsPool.Count > 0)
			{
				element = _elementsPool.Pop();
			}
			else
			{
				element = _builder();
			}
			// The caller's callback runs before the element goes back, so it can reset the element
			// first.
			Action releasePoolAction = () =>
			{
				if (disposeAction != null)
					disposeAction(element);
				ReleaseElement(element);
			};

			return new Registration(element, releasePoolAction);
		}

		private void ReleaseElement(TElement element)
		{
			if (!HasPoolReachedCapacity())
			{
				_elementsPool.Push(element);
			}
			else
			{
				element.TryDispose();	
			}	
		}

		private bool HasPoolReachedCapacity()
		{
			// With a limit of 2 and two elements stored, a third released element is disposed
			// instead of pushed.
			return _maxElements.HasValue && _elementsPool.Count >= _maxElements.Value;  
		}

		public void Dispose()
		{
			foreach (var element in _elementsPool)
			{
				element.TryDispose();
			}

			_elementsPool.Clear();
		}
	}
}
