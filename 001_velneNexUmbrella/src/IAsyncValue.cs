using System;

namespace velneNex.Umbrella
{
	/// <summary>
	/// An observable that yields at most one value, then completes.
	/// </summary>
	/// <typeparam name="T">Type of the value.</typeparam>
	public interface IAsyncValue<out T> : IObservable<T>
	{
	}
}
