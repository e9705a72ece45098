/*
 * Combines the named scheduler with IDisposable and adds no member of its own.
 */
using System;

namespace velneNex.Umbrella.Concurrency
{
	public interface IDisposableNamedScheduler : INamedScheduler, IDisposable
	{
	}
}
