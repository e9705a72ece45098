/*
 * Turns a query builder into the query that sends it. The query is cold: each subscription sends
 * the request over HttpClient (with the builder's method, URI, headers, body and content type) and
 * gives the response, whatever its status, to be read and disposed by the subscriber.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Web.Query
{
	public static class QueryExecutionExtensions
	{
		/// <summary>
		/// One HttpClient for each pair of auto-redirect and decompression settings, shared by all
		/// queries. These settings live on the handler, not on the request, so each pair needs its
		/// own client. Clients are never removed here.
		/// </summary>
		private static readonly ConcurrentDictionary<Tuple<bool, bool>, HttpClient> _clients = new ConcurrentDictionary<Tuple<bool, bool>, HttpClient>();

		/// <summary>
		/// When set, builders made afterwards keep every value of a parameter set more than once.
		/// </summary>
		public static bool AllowDuplicateParameters { get; set; }

		public static IQuery Execute(this IQueryBuilder builder)
		{
			return new HttpQuery(builder);
		}

		private static HttpClient GetClient(bool allowAutoRedirect, bool acceptCompression)
		{
			return _clients.GetOrAdd(
				Tuple.Create(allowAutoRedirect, acceptCompression),
				key => new HttpClient(new HttpClientHandler
				{
					AllowAutoRedirect = key.Item1,
					AutomaticDecompression = key.Item2 ? DecompressionMethods.GZip | DecompressionMethods.Deflate : DecompressionMethods.None
				}));
		}

		private class HttpQuery : IQuery
		{
			private readonly IQueryBuilder _builder;

			public HttpQuery(IQueryBuilder builder)
			{
				_builder = builder;
			}

			public Uri Uri
			{
				get { return _builder.Uri; }
			}

			public IServiceLocator ServiceLocator
			{
				get { return _builder.ServiceLocator; }
			}

			public IDisposable Subscribe(IObserver<QueryResponse> observer)
			{
				// Each subscription runs Send again on the builder's scheduler, or on the default
				// one. Disposing the subscription cancels the token given to Send.
				return Observable.FromAsync(Send, _builder.Scheduler ?? Scheduler.Default).Subscribe(observer);
			}

			private async Task<QueryResponse> Send(CancellationToken ct)
			{
				var request = new HttpRequestMessage(new HttpMethod(_builder.Method), _builder.Uri);
				var body = _builder.GetRequestStream();
				if (body != null)
				{
					request.Content = new StreamContent(body);
					if (_builder.ContentType.HasValue())
					{
						request.Content.Headers.TryAddWithoutValidation("Content-Type", _builder.ContentType);
					}
				}

				foreach (var header in _builder.HttpHeaders)
				{
					AddHeader(request, header.Key, header.Value);
				}
				// Async header values are computed one at a time, in order, each awaited with the
				// query's token.
				foreach (var header in _builder.AsyncHttpHeaders)
				{
					AddHeader(request, header.Key, await header.Value(ct));
				}
				request.Headers.ExpectContinue = _builder.ExpectContinue;

				// ResponseHeadersRead returns once the headers arrive, so the body is streamed
				// rather than buffered. Error statuses are returned, not thrown.
				var response = await GetClient(_builder.AllowAutoRedirect, _builder.AcceptCompression).SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
				if (_builder.DebugMode)
				{
					this.Log().Debug("{0} {1}: {2}".InvariantCultureFormat(_builder.Method, _builder.Uri, response.StatusCode));
				}

				// Response and content headers are merged into one map that ignores case, so
				// "content-type" finds Content-Type.
				IDictionary<string, IEnumerable<string>> headers = response.Headers
					.Concat(response.Content.Headers)
					.ToDictionary(h => h.Key, h => h.Value, StringComparer.OrdinalIgnoreCase);

				// The HttpResponseMessage is disposed only with the QueryResponse, which keeps it
				// alive while the subscriber reads the stream.
				return new QueryResponse(response.StatusCode, headers, await response.Content.ReadAsStreamAsync(ct), response.Dispose);
			}

			private static void AddHeader(HttpRequestMessage request, string name, string value)
			{
				// Names the request headers reject, such as content headers, go to the content
				// instead. They are dropped when there is no body.
				if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
				{
					request.Content.Headers.TryAddWithoutValidation(name, value);
				}
			}
		}
	}
}
