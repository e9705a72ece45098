/*
 * An entity value produced by a query, exposing that query.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;

	public interface IQueryEntity<TEntity> : IAsyncValue<TEntity>, IObservable<TEntity>
	{
		IQuery Query { get; }
	}
}
