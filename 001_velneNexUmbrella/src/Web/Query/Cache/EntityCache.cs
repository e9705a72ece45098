using System.ComponentModel;

namespace velneNex.Umbrella.Web.Query.Cache
{
	/// <summary>
	/// Exposes helpers relative to the <see cref="Cache.EntityCache"/>, its provider and its default configuration.
	/// </summary>
	public static class EntityCache
	{
		static EntityCache()
		{
			CacheServiceName = "MemoryCache";
		}

		/// <summary>
		/// Gets or sets the name of the service used by default when instantiating the <see cref="Cache.EntityCache"/>.
		/// The default service is a memory cache.
		/// </summary>
		[DefaultValue("MemoryCache")]
		public static string CacheServiceName { get; set; }
	}
}
