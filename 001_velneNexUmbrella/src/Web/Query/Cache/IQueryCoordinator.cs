/*
 * Wraps a query's source observable, producing the observable callers subscribe to.
 */
namespace velneNex.Umbrella.Web.Query.Cache
{
	using System;

	public interface IQueryCoordinator
	{
		IObservable<T> Observe<T>(IQuery sourceQuery, Func<IObservable<T>> source);
	}
}
