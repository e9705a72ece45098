/*
 * A query source rooted at a base URI.
 */
namespace velneNex.Umbrella.Web.Query
{
	using System;

	public interface IRepository : IServiceLocatorProvider
	{
		Uri BaseUri { get; }
	}
}
