using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Extensions
{
	public static class DisposableExtensions
	{
		/// <summary>
		/// Adds the disposable to the composite, so that it is disposed with it, and returns it.
		/// </summary>
		public static T DisposeWith<T>(this T disposable, CompositeDisposable composite)
			where T : IDisposable
		{
			composite.Add(disposable);
			return disposable;
		}

		/// <summary>
		/// Disposes the instance if it is disposable.
		/// </summary>
		public static void TryDispose(this object instance)
		{
			(instance as IDisposable)?.Dispose();
		}

		/// <summary>
		/// Disposes the disposable, unless it is null.
		/// </summary>
		public static void SafeDispose(this IDisposable disposable)
		{
			disposable?.Dispose();
		}

		/// <summary>
		/// Disposes all the items, logging (instead of throwing) the errors.
		/// </summary>
		public static void DisposeAllOrLog<T>(this IEnumerable<T> items, string message)
			where T : IDisposable
		{
			foreach (var item in items)
			{
				try
				{
					item?.Dispose();
				}
				catch (Exception e)
				{
					typeof(DisposableExtensions).Log().Error(message, e);
				}
			}
		}
	}
}
