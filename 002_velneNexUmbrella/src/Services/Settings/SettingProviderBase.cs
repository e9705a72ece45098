/*
 * Base class for setting stores. Derived classes supply a synchronous read and a synchronous
 * write. GetValue and SetValue wrap those in async values that run on the access scheduler. A
 * missing value comes back as an empty sequence, not as default(T). Each completed write signals
 * _dirtySubject, and disposal releases everything in _disposables.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract.Settings;

namespace velneNex.Umbrella.Services.Settings
{
	/// <summary>
	/// Provides a base class for implementing <see cref="ISettingProvider"/>, 
	/// the class provide a centralized way to <see cref="GetValue{T}"/> and <see cref="SetValue{T}"/> in an async manner, 
	/// and it also provides a <see cref="_dirtySubject"/> that you can use to get notified when a value has changed.
	/// </summary>
	public abstract class SettingProviderBase : ISettingProvider
	{
		private readonly object _storageLock = new object();
		/// <summary>
		/// InternalGetValue and InternalSetValue run only as work scheduled here, never directly in
		/// the caller's call.
		/// </summary>
		private readonly IScheduler _accessScheduler;
		protected readonly CompositeDisposable _disposables = new CompositeDisposable();
		/// <summary>
		/// Emits once after each write finishes. The constructor adds it to _disposables, so it is
		/// disposed with the provider.
		/// </summary>
		protected readonly Subject<Unit> _dirtySubject = new Subject<Unit>();

		public SettingProviderBase(IScheduler accessScheduler)
		{
			_accessScheduler = accessScheduler;

			_dirtySubject.DisposeWith(_disposables);
		}

		/// <summary>
		/// Provides an implementation for <see cref="ISettingProvider.GetValue{T}(string)"/>.
		/// </summary>
		/// <remarks>This method is called on the access <see cref="IScheduler"/>.</remarks>
		protected abstract bool InternalGetValue<T>(string name, out T value);

		/// <inheritdoc />
		public IAsyncValue<T> GetValue<T>(string name)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					T value;
					if (InternalGetValue(name, out value))
					{
						return Notification.CreateOnNext(value);
					}
					else
					{
						// A missing key completes with no value. SettingsService relies on this
						// emptiness to decide when to apply a default.
						return Notification.CreateOnCompleted<T>();
					}
				},
				_accessScheduler
			)
			.AsAsyncValue();
		}

		/// <summary>
		/// Provides an implementation for <see cref="ISettingProvider.SetValue{T}(string, T)"/>.
		/// </summary>
		/// <remarks>This method is called on the access <see cref="IScheduler"/>.</remarks>
		protected abstract void InternalSetValue<T>(string name, T value);

		/// <inheritdoc />
		public IAsyncValue<Unit> SetValue<T>(string name, T value)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					InternalSetValue(name, value);
					// Only signaled after InternalSetValue returns. If the write throws, no dirty
					// notification is sent.
					_dirtySubject.OnNext(Unit.Default);
				},
				_accessScheduler
			);
		}

		#region IDisposable

		/// <inheritdoc />
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="SettingProviderBase"/> class.
		/// </summary>
		~SettingProviderBase()
		{
			try
			{
				// Exceptions are swallowed here because nothing can handle them on the finalizer
				// thread.
				Dispose(false);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Disposes this instance and any underlying resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The same path runs from Dispose and from the finalizer. It also releases anything
			// derived classes added to _disposables.
			_disposables.Dispose();
		}
		#endregion
	}
}
