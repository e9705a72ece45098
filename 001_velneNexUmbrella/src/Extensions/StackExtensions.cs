/*
 * Stack helpers: peeking that tolerates an empty stack, and pushing a value with a handle that
 * pops on disposal.
 */
using System;
using System.Collections.Generic;
namespace velneNex.Umbrella.Extensions
{
	public static class StackExtensions
	{
		public static T PeekOrDefault<T>(this Stack<T> stack)
		{
			if (!stack.Empty<T>())
			{
				return stack.Peek();
			}
			return default(T);
		}
		public static IDisposable Subscribe<T>(this Stack<T> stack, T value)
		{
			stack.Push(value);
			return ActionExtensions.ToDisposable(Actions.Create(delegate
			{
				// Pops whatever is on top, so the pushed value is the one removed only if handles
				// are disposed in reverse push order.
				stack.Pop();
			}));
		}
	}
}
