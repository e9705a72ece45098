/*
 * Stores each setting in a Windows ApplicationDataContainer as a byte array produced by the
 * serializer. Reads copy the stored bytes into a stream and deserialize them back to the requested
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using Windows.Storage;
using velneNex.Umbrella.Patterns.Serialization;

namespace velneNex.Umbrella.Services.Settings
{
	/// <summary>
	/// Provides a <see cref="ISettingProvider"/> that stores values in a <see cref="ApplicationDataContainer"/>.
	/// It relies on an <see cref="ISerializer"/> to serialize the values in a bytes array.
	/// </summary>
	public class ApplicationDataContainerSettingProvider : SettingProviderBase
	{
		private ApplicationDataContainer _dataContainer;
		private ISerializer _serializer;

		/// <summary>
		/// Creates a instance of <see cref="ApplicationDataContainerSettingProvider"/> for the specified scheduler and container.
		/// </summary>
		public ApplicationDataContainerSettingProvider(IScheduler accessScheduler, ISerializer serializer, ApplicationDataContainer dataContainer)
			: base(accessScheduler)
		{
			_dataContainer = dataContainer;
			_serializer = serializer;
		}

		/// <inheritdoc />
		protected override bool InternalGetValue<T>(string name, out T value)
		{
			object data;
			// Returning false makes the base GetValue complete empty instead of emitting
			// default(T).
			if (!_dataContainer.Values.TryGetValue(name, out data))
			{
				value = default(T);
				return false;
			}

			// The cast to byte[] holds only for entries written by InternalSetValue. A container
			// entry of another type throws InvalidCastException.
			using (var ms = new MemoryStream((byte[])data))
			{
				value = _serializer.Deserialize<T>(ms);
				return true;
			}
		}

		/// <inheritdoc />
		protected override void InternalSetValue<T>(string name, T value)
		{
			using (var ms = new MemoryStream())
			{
				using (var stream = _serializer.Serialize(value))
				{
					// The serializer's output stream is copied into a buffer because the container
					// stores the byte array from ToArray, not the stream.
					stream.CopyTo(ms);
				}

				_dataContainer.Values[name] = ms.ToArray();
			}
		}
	}
}
