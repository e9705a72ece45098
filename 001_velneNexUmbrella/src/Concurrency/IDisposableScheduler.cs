/*
 * An Rx scheduler that can also be disposed; it adds no member of its own.
 */
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
	public interface IDisposableScheduler : IScheduler, IDisposable
	{
	}
}
