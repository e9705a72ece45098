/*
 * Pairs an observable with the query that produced it, so that a plain IObservable<T> can be
 * passed where an IQueryEntity<T> is expected.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;

	public static class QueryEntityExtensions
	{
		public static IQueryEntity<T> AsQueryEntity<T>(this IObservable<T> source, IQuery query)
		{
			return new QueryEntity<T>(query, source);
		}

		private class QueryEntity<T> : IQueryEntity<T>
		{
			private readonly IObservable<T> _source;

			public QueryEntity(IQuery query, IObservable<T> source)
			{
				Query = query;
				_source = source;
			}

			public IQuery Query { get; private set; }

			IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
			{
				// Subscriptions pass straight through to the source observable.
				return _source.Subscribe(observer);
			}
		}
	}
}
