
/*
 * Collects everything needed to send one HTTP request. This covers the URI, method and content
 * type, plain headers, headers whose values are fetched asynchronously with a cancellation token,
 * query and payload parameters, and the request body stream. It also sets the scheduler,
 * compression, redirect and expect-continue options and a debug flag. AppendPath returns a
 * builder, so calls can be chained.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reactive.Concurrency;
	using System.Threading;
	using System.Threading.Tasks;

	public interface IQueryBuilder : IServiceLocatorProvider
	{
		IList<KeyValuePair<string, string>> HttpHeaders { get; }

		IList<KeyValuePair<string, Func<CancellationToken, Task<string>>>> AsyncHttpHeaders { get; }

		IDictionary<string, string> Parameters { get; }

		IDictionary<string, string> PayloadParameters { get; }

		Uri Uri { get; }

		String Method { get; }

		String ContentType { get; }

		global::System.Reactive.Concurrency.IScheduler Scheduler { get; }

		Boolean AcceptCompression { get; set; }

		Boolean AllowAutoRedirect { get; }

		/// <summary>
		/// Null leaves expect-continue unspecified; true or false sets it explicitly.
		/// </summary>
		Boolean? ExpectContinue { get; }

		Stream GetRequestStream();

		IQueryBuilder AppendPath(string value);

		Boolean DebugMode { get; }
	}
}
