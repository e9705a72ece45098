/*
 * Accumulates the parts of an HTTP request and turns them into a final Uri and request body on
 * demand. The parts are the base URI plus an appended path, query parameters, headers, body
 * parameters and settings. The Uri is rebuilt from the current state on every read, with query
 * parameters sorted by ordinal key. GetRequestStream form-encodes payload parameters into a fresh
 * stream unless a raw RequestStream is used instead. The factory creates builders with a preset
 * method, and extension methods fill them in.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using velneNex.Umbrella.Collections;
	using velneNex.Umbrella.Extensions;
	using Microsoft.Practices.ServiceLocation;
	using System.Reactive.Concurrency;

    internal class QueryBuilder : IQueryBuilder, IServiceLocatorProvider
    {
        private Uri _baseUri;
        private bool? _expectContinue;
        private Func<string, string> _urlEncoder;
        private IComparer<string> _comparer = StringComparer.Ordinal;
        private bool _allowAutoRedirect = true;
        private string _path = "";

		public QueryBuilder(
			Uri uri,
			IServiceLocator serviceLocator,
            IScheduler scheduler,
			bool debugMode = false)
        {
            _baseUri = uri;
            HttpHeaders = new List<KeyValuePair<string, string>>();
            AsyncHttpHeaders = new List<KeyValuePair<string, Func<CancellationToken, Task<string>>>>();
            // The dictionary type is chosen once per builder, from the global
            // AllowDuplicateParameters flag at construction time.
            Parameters = QueryExecutionExtensions.AllowDuplicateParameters
                ? (IDictionary<string, string>)new ConcatenatingDictionary(separator: '&')
                : new Dictionary<string, string>();
            AsyncParameters = new Dictionary<string, Task<string>>();
            PayloadParameters = new Dictionary<string, string>();
			AsyncPayloadParameters = new Dictionary<string, Task<string>>();
			Scheduler = scheduler;
			DebugMode = debugMode;
            ServiceLocator = serviceLocator;
        }

        public IList<KeyValuePair<string, string>> HttpHeaders { get; private set; }

        public IList<KeyValuePair<string, Func<CancellationToken, Task<string>>>> AsyncHttpHeaders { get; private set; }

        public IDictionary<string, string> Parameters { get; private set; }

        private IDictionary<string, Task<string>> AsyncParameters { set; get; }

        public IDictionary<string, string> PayloadParameters { get; private set; }

		private IDictionary<string, Task<string>> AsyncPayloadParameters { set; get; }

		public Uri Uri
        {
            get
            {
                var uri = new Uri(_baseUri + _path);

                // Ordering with the ordinal comparer makes the query string independent of
                // insertion order: adding b=2 and then a=1 still yields a before b.
                return Parameters.Any()
                    ? UriFactory.Create(uri, Parameters.OrderBy(a => a.Key, _comparer) , UrlEncoder)
                    : uri;
            }
        }

        public virtual string Method { get; set; }

        public virtual bool? ExpectContinue
        {
            get { return _expectContinue; }
        }

        public virtual string ContentType { get; set; }

        public virtual bool AcceptCompression { get; set; }

        public virtual bool AllowAutoRedirect
        {
            get { return _allowAutoRedirect; }
        }

        public virtual Func<string, string> UrlEncoder
        {
            get { return _urlEncoder; }
        }

		public IScheduler Scheduler { get; set; }

        /// <summary>
        /// This value can only be read through GetRequestStream, which decides between this stream
        /// and the payload parameters.
        /// </summary>
        public Stream RequestStream { protected get; set; }

        public virtual Stream GetRequestStream()
        {
            // Payload parameters take precedence over RequestStream. Having both set is rejected
            // rather than one being silently dropped.
            if (PayloadParameters.Any())
            {
                if (RequestStream != null)
                {
                    throw new InvalidOperationException("Cannot set both RequestStream and PayloadParameters");
                }

                var stream = new MemoryStream();
                // Uses UTF-8 without a byte order mark, so the form body starts directly with the
                // encoded text.
                TextWriter writer = new StreamWriter(stream, new UTF8Encoding(false));

				// Payload keys are sorted with the default string comparer, unlike query keys,
				// which use the ordinal one.
				writer.Write(UriFactory.CreateUrlEncodedParameters(PayloadParameters.OrderBy(x => x.Key), UrlEncoder));

                writer.Flush();
                // Rewinds so the caller reads the body from the start. Each call builds a new
                // stream.
                stream.Seek(0, SeekOrigin.Begin);

                return stream;
            }

            // This is null when neither a stream nor payload parameters were supplied.
            return RequestStream;
        }

        /// <summary>
        /// Append additional URI segments (i.e. /foo/bar) to a base endpoint
        /// that contains query parameters such as {baseuri}?key1=value1&amp;key2=value2
        /// 
        /// If BaseUri contains any query parameters, we cannot append additional paths
        /// since it is ambiguous where the "path" section ends and the "query parameters" section begins.
        /// </summary>
        /// <param name="value">The additional path to append</param>
        /// <returns>IQueryBuilder</returns>
        public IQueryBuilder AppendPath(string value)
        {
            if (!_baseUri.Query.IsNullOrEmpty())
            {
                throw new NotSupportedException("BaseUri already contains query parameters. You cannot add paths to this builder.");
            }

            // Segments are concatenated with no separator: AppendPath("/foo") and then
            // AppendPath("/bar") give /foo/bar.
            _path += value;

            return this;
        }

        public bool DebugMode { get; set; }

        public IServiceLocator ServiceLocator { get; private set; }

    }
}
