namespace velneNex.Umbrella.Web.Query
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using velneNex.Umbrella.Extensions;

    /// <summary>
    /// Provides a set of methods for configuring requests.
    /// </summary>
    public static class QueryBuilderExtensions
    {
        /// <summary>
        /// Adds the specified parameter to the request.
        /// </summary>
        /// <param name="query">The web builder.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The continued request.</returns>
        public static T Param<T>(this T query, string name, string value)
            where T : IQueryBuilder
        {
            query.Parameters[name] = value;
            return query;
        }

        /// <summary>
        /// Adds the specified parameter to the request based on the results of the specified condition.
        /// </summary>
        /// <param name="query">The web builder.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="condition">The test that must pass for the parameter to be added.</param>
        /// <returns>The continued request.</returns>
        public static T Param<T>(this T query, string name, string value, Func<bool> condition)
            where T : IQueryBuilder
        {
            if (!condition())
                return query;
            return Param(query, name, value);
        }

        /// <summary>
        /// Adds the specified parameter to the request body of the request.
        /// </summary>
        /// <param name="query">The web builder.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The continued request.</returns>
        public static T PayloadParam<T>(this T query, string name, string value)
            where T : IQueryBuilder
        {
            query.PayloadParameters[name] = value;
            return query;
        }

        /// <summary>
        /// Adds the specified parameter to the payload based on the results of the specified condition.
        /// </summary>
        /// <param name="query">The web builder.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="condition">The test that must pass for the parameter to be added.</param>
        /// <returns>The continued request.</returns>
        public static T PayloadParam<T>(this T query, string name, string value, Func<bool> condition)
            where T : IQueryBuilder
        {
            if (!condition())
                return query;
            return PayloadParam(query, name, value);
        }

        /// <summary>
        /// Sets the name and value of an HTTP header to be sent with the request.
        /// </summary>
        /// <param name="query">The web builder.</param>
        /// <param name="name">The name of the header.</param>
        /// <param name="value">The value of the header.</param>
        /// <returns>The continued request</returns>
        public static T Header<T>(this T query, string name, string value)
            where T : IQueryBuilder
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            var header = new KeyValuePair<string, string>(name, value);

            // Header already present?
            if (query.HttpHeaders.Any(kvp =>
                kvp.Key.SafeEquals(name)
                && kvp.Value.SafeEquals(value)))
            {
                throw new InvalidOperationException("Header/Value already present in the list of Headers");
            }

            query.HttpHeaders.Add(header);
            return query;
        }

        /// <summary>
        /// Specifies whether to attempt to acquire compressed versions of a network resource.
        /// </summary>
        /// <param name="query">The Web query.</param>
        /// <param name="acceptCompression">If true, the request will attempt to use gzip encoding.  Default is <b>false</b>.</param>
        /// <returns>The continued request</returns>
        public static T AcceptCompression<T>(this T query, bool acceptCompression)
            where T : IQueryBuilder
        {
            query.AcceptCompression = acceptCompression;
            return query;
        }
        
        /// <summary>
        /// Returns the query builder unchanged.
        /// </summary>
        /// <param name="qb">The Web query.</param>
        /// <returns>The continued request</returns>
        public static IQueryBuilder DisableSystemCache(this IQueryBuilder qb)
        {
            return qb;
        }
    }
}
