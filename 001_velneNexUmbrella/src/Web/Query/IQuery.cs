
/*
 * A web request for a Uri whose response is available as an async value and as a stream.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;

	public interface IQuery : IAsyncValue<QueryResponse>, IObservable<QueryResponse>, IServiceLocatorProvider
	{
		Uri Uri { get; }
	}
}
