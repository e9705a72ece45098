/*
 * Starts a query builder for one HTTP verb against the repository's base URI, resolving
 * IQueryBuilderFactory from the repository's own locator on each call.
 */
using System.IO;

namespace velneNex.Umbrella.Web.Query
{
	public static class RepositoryExtensions
	{
		public static IQueryBuilder Get(this IRepository repository)
		{
			return repository.ServiceLocator.GetInstance<IQueryBuilderFactory>().Get(repository.BaseUri);
		}

		/// <summary>
		/// Post and Delete default to form-urlencoded, while Put defaults to no content type.
		/// </summary>
		public static IQueryBuilder Post(
			this IRepository repository,
			Stream requestStream = null,
			string contentType = "application/x-www-form-urlencoded"
		)
		{
			return repository.ServiceLocator.GetInstance<IQueryBuilderFactory>().Post(repository.BaseUri, requestStream, contentType);
		}

		public static IQueryBuilder Put(
			this IRepository repository,
			Stream requestStream = null,
			string contentType = null
		)
		{
			return repository.ServiceLocator.GetInstance<IQueryBuilderFactory>().Put(repository.BaseUri, requestStream, contentType);
		}

		/// <summary>
		/// A call to Delete() with no arguments binds here, because C# prefers the overload without
		/// omitted optional parameters, so the content type is null rather than form-urlencoded.
		/// </summary>
		public static IQueryBuilder Delete(this IRepository repository)
		{
			return repository.Delete(null, null);
		}

		public static IQueryBuilder Delete(
			this IRepository repository,
			Stream requestStream = null,
			string contentType = "application/x-www-form-urlencoded"
		)
		{
			return repository.ServiceLocator.GetInstance<IQueryBuilderFactory>().Delete(repository.BaseUri, requestStream, contentType);
		}
	}
}
