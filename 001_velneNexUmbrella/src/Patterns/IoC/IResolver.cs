/*
 * Tries to resolve an object for a type and a name from a container.
 */
using System;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Patterns.IoC
{
	public interface IResolver
	{
		object TryResolve(Type type, string name, Container container);
	}
}
