/*
 * Wraps the source in an EntityCache<T>, returning it as the same IQueryEntity<T> interface.
 */
namespace velneNex.Umbrella.Web.Query
{
    using velneNex.Umbrella.Web.Query.Cache;

    public static class QueryEntityCacheExtensions
	{
		public static IQueryEntity<T> Cache<T>(this IQueryEntity<T> source) where T : class
		{
			return new EntityCache<T>(source);
		}
	}
}
