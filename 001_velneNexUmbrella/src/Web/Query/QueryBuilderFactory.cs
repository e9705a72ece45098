/*
 * Creates a new QueryBuilder for each request and presets its HTTP method. Every builder gets the
 * same service locator, scheduler and debug flag. GET builders carry no body settings. POST, PUT
 * and DELETE builders also take a content type and a raw request stream, which conflicts with any
 * payload parameter later added to the same builder once the body is requested. These members are
 * explicit interface implementations, reachable only through IQueryBuilderFactory.
 */
namespace velneNex.Umbrella.Web.Query
{
    using System;
    using System.IO;
    using velneNex.Umbrella.Extensions;
    using Microsoft.Practices.ServiceLocation;
    using System.Reactive.Concurrency;

    public class QueryBuilderFactory : IQueryBuilderFactory
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly IScheduler _scheduler;
        private readonly bool _debugMode;

        /// <summary>
        /// debugMode defaults to off and is copied into every builder this factory creates.
        /// </summary>
        public QueryBuilderFactory(IServiceLocator serviceLocator, IScheduler scheduler, bool debugMode = false)
        {
            _serviceLocator = serviceLocator;
            _scheduler = scheduler;
            _debugMode = debugMode;
        }

        IQueryBuilder IQueryBuilderFactory.Get(Uri baseUri)
        {
            return new QueryBuilder(baseUri, _serviceLocator, _scheduler, _debugMode)
            {
                Method = "GET",
            };
        }

        IQueryBuilder IQueryBuilderFactory.Post(Uri baseUri, Stream requestStream, string contentType)
        {
            return new QueryBuilder(baseUri, _serviceLocator, _scheduler, _debugMode)
            {
                Method = "POST",
                ContentType = contentType,
                RequestStream = requestStream,
            };
        }

        IQueryBuilder IQueryBuilderFactory.Put(Uri baseUri, Stream requestStream, string contentType)
        {
            return new QueryBuilder(baseUri, _serviceLocator, _scheduler, _debugMode)
            {
                Method = "PUT",
                ContentType = contentType,
                RequestStream = requestStream,
            };
        }


        IQueryBuilder IQueryBuilderFactory.Delete(Uri baseUri, Stream requestStream, string contentType)
        {
            return new QueryBuilder(baseUri, _serviceLocator, _scheduler, _debugMode)
            {
                Method = "DELETE",
                ContentType = contentType,
                RequestStream = requestStream,
            };
        }
    }
}
