/*
 * Exposes the wrapped value that extension methods read, untyped and typed.
 */
using System;

namespace velneNex.Umbrella.Extensions
{
	public interface IExtensionPoint
	{
		object ExtendedValue { get; }
	}

	public interface IExtensionPoint<out T> : IExtensionPoint
	{
		new T ExtendedValue { get; }
	}
}
