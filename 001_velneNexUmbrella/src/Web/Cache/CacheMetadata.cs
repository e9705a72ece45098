namespace velneNex.Umbrella.Web.Cache
{
	/// <summary>
	/// A named value kept with a cache entry, such as a response header.
	/// </summary>
	public class CacheMetadata
	{
		public CacheMetadata(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; private set; }

		public string Value { get; private set; }
	}
}
