/*
 * Turns query responses into typed objects. The observable Deserialize resolves an ISerializer and
 * maps each response through the single-response Deserialize. That method returns a
 * selector-supplied or Funcs<T>.Default value for 204 and 205, and otherwise deserializes the
 * stream under a performance measure and an optional trace activity. With keepMetadata, the
 * response headers are attached to the result through EntityMetadata, where the cache helpers read
 * Cache-Control, Date and Expires back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Diagnostics.Eventing;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Web.Cache;

namespace velneNex.Umbrella.Web.Query
{
	public static class QueryResponseExtensions
	{
		#region TraceProvider
		private static readonly IEventProvider _trace = Tracing.Get(TraceProvider.Id);

		public static class TraceProvider
		{
			public static readonly Guid Id = Guid.Parse("{969B40F8-7FBB-4631-8A6B-123D67FBE80A}");
		}
		#endregion

		public static IObservable<T> Deserialize<T>(
			this IObservable<QueryResponse> source,
			Func<T> emptyResponseSelector = null,
			bool keepMetadata = true
		)
		{
			// The locator and serializer are resolved once, when Deserialize is called, not per
			// response.
			var remoteService = source is IServiceLocatorProvider ? ((IServiceLocatorProvider)source).ServiceLocator : ServiceLocator.Current;
			var deserializer = remoteService.GetInstance<ISerializer>();

			return source.Select(response => response.Deserialize(deserializer, emptyResponseSelector, keepMetadata));
		}

		public static T Deserialize<T>(
			this QueryResponse queryResponse,
			ISerializer deserializer,
			Func<T> emptyResponseSelector = null,
			bool keepMetadata = false
		)
		{
			var statusCode = queryResponse.SelectOrDefault(r => r.StatusCode, HttpStatusCode.OK);
			// 204 No Content and 205 Reset Content carry no body, so the stream is not read; for
			// example, a 204 without a selector yields the Funcs<T>.Default value.
			if (statusCode == HttpStatusCode.NoContent || statusCode == HttpStatusCode.ResetContent)
			{
				var result = (emptyResponseSelector ?? Funcs<T>.Default)();

				if (keepMetadata)
				{
					// SetMetaData ignores a null entity, so a null fallback keeps no headers.
					EntityMetadata.SetMetaData(result, queryResponse);
				}

				return result;
			}

			return
				queryResponse
					.SelectOrDefault(r => r.Stream)
					.SelectOrDefault(
						s =>
						{
							// TryWriteActivityEvent returns null when tracing is off, and a using
							// block over null simply disposes nothing.
							using (Performance.Measure("Deserialization"))
							using (TryWriteActivityEvent(typeof(T), deserializer))
							{
								var result = deserializer.Deserialize<T>(s);

								if (keepMetadata)
								{
									EntityMetadata.SetMetaData(result, queryResponse);
								}

								return result;
							}
						}
					);
		}

		private static IDisposable TryWriteActivityEvent(Type type, ISerializer deserializer)
		{
			if (_trace.IsEnabled)
			{
				// The activity payload is the target type and the serializer's class name.
				return _trace.WriteEventActivity(1, 2, new[] { type.ToString(), deserializer.GetType().Name });
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The observable overload defaults keepMetadata to true, so entities from ToEntity carry
		/// their response headers.
		/// </summary>
		public static IQueryEntity<T> ToEntity<T>(
			this IQuery source,
			Func<T> emptyResponseSelector = null
		) where T : class
		{
			var response = source.Deserialize<T>(emptyResponseSelector);

			return response.AsQueryEntity(source);
		}
	}

	public static class EntityMetadata
	{
		/// <summary>
		/// Headers are stored per entity object and per header key, each value copied into an
		/// array; that is why readers request string[].
		/// </summary>
		private static WeakAttachedDictionary<object, object> _queryResponses = new WeakAttachedDictionary<object, object>();

		public static void SetMetaData(object entity, QueryResponse response)
		{
			if (entity != null)
			{
				foreach (var header in response.Headers)
				{
					_queryResponses.SetValue(entity, header.Key, header.Value.ToArray());
				}
			}
		}

		public static T GetMetadata<T>(object entity, string key, Func<T> defaultSelector = null)
		{
			if (entity == null)
			{
				// A null entity returns the default at once, without consulting the store.
				return (defaultSelector ?? Funcs<T>.Default)();
			}

			return _queryResponses.GetValue<T>(entity, key, defaultSelector);
		}
	}
}
