/*
 * A query with an optional upper bound on cache lifetime.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;

	public interface ICachedQuery : IQuery, IAsyncValue<QueryResponse>, IObservable<QueryResponse>, IServiceLocatorProvider
	{
		TimeSpan? MaximumTimeToLive { get; }
	}
}
