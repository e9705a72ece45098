namespace velneNex.Umbrella.Web.Query.Cache
{
	public enum CachePolicy : byte
	{
		/// <summary>
		/// Uses source query's policy.
		/// </summary>
		Inherit,

		/// <summary>
		/// Only query the source and don't cache results.
		/// </summary>
		NoCache,

		/// <summary>
		/// Only query the cache and don't use source is missing or expired.
		/// </summary>
		CacheOnly,

		/// <summary>
		/// Query the cache, if missing or expired, query the source.
		/// The queries are not overlapping.
		/// </summary>
		CacheAndRefresh,

		/// <summary>
		/// Query the cache if it exists and is not expired, but always
		/// overlap with the source query, cache and return. Therefore,
		/// two results will be reported, but may be identical.
		/// </summary>
		CacheThenRefresh,

		/// <summary>
		/// Remove cached item and don't report results.
		/// </summary>
		Discard,

		/// <summary>
		/// The policy that the query was built with.
		/// </summary>
		Default = Inherit,
	}
}
