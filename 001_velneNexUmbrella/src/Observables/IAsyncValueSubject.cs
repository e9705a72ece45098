/*
 * Joins an async value and a subject into one disposable type.
 */
using System;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Observables
{
	public interface IAsyncValueSubject<T> : IAsyncValue<T>, ISubject<T>, IDisposable
	{
	}
}
