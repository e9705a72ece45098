/*
 * The response of a query: its status, its headers (which the caches add to) and its body.
 * Disposing it runs the action given for the resources behind the body.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace velneNex.Umbrella.Web.Query
{
	public class QueryResponse : IDisposable
	{
		private readonly Action _onDispose;
		private readonly DateTimeOffset _receptionTime = DateTimeOffset.UtcNow;

		public QueryResponse(HttpStatusCode statusCode, IDictionary<string, IEnumerable<string>> headers, Stream stream, Action onDispose)
		{
			StatusCode = statusCode;
			Headers = headers;
			Stream = stream;
			_onDispose = onDispose;
		}

		public HttpStatusCode StatusCode { get; private set; }

		public IDictionary<string, IEnumerable<string>> Headers { get; private set; }

		public Stream Stream { get; private set; }

		/// <summary>
		/// When the response was first received: its X-Umbrella-CreationTime header, else when this instance was made.
		/// </summary>
		public DateTimeOffset CreationTime
		{
			get
			{
				IEnumerable<string> values;
				DateTimeOffset creationTime;
				return Headers.TryGetValue("X-Umbrella-CreationTime", out values)
					&& DateTimeOffset.TryParse(values.FirstOrDefault(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out creationTime)
					? creationTime
					: _receptionTime;
			}
		}

		public void Dispose()
		{
			Stream?.Dispose();
			_onDispose?.Invoke();
		}
	}
}
