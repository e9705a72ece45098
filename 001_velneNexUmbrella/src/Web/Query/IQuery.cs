using velneNex.Umbrella.Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Web.Query
{
	using System;

	public interface IQuery : IAsyncValue<QueryResponse>, IObservable<QueryResponse>, IServiceLocatorProvider
	{
		Uri Uri { get; }
	}
}
