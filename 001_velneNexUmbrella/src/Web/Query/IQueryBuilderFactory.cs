
/*
 * Creates request builders for a base URI. POST, PUT and DELETE take a body stream and its content
 * type; GET takes neither.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;
	using System.IO;
	using System.Reactive.Concurrency;

	public interface IQueryBuilderFactory
	{
		IQueryBuilder Get(Uri baseUri);

		IQueryBuilder Post(Uri baseUri, Stream requestStream, string contentType);

		IQueryBuilder Put(Uri baseUri, Stream requestStream, string contentType);

		IQueryBuilder Delete(Uri baseUri, Stream requestStream, string contentType);
	}
}
