/*
 * Holds one cached value together with its creation date and metadata, and each of these is fixed
 * at construction.
 */
namespace velneNex.Umbrella.Web.Cache
{
	using System;

	public class CacheItem<T>
	{
	    public CacheItem(string key, DateTimeOffset creationDate, T value, CacheMetadata[] metadata)
	    {
	        Key = key;
	        CreationDate = creationDate;
	        Value = value;
	        Metadata = metadata;
	    }

	    public DateTimeOffset CreationDate { get; private set; }
	    public T Value { get; private set; }
	    public CacheMetadata[] Metadata { get; private set; }
	    /// <summary>
	    /// Stored but private, so callers cannot read it back.
	    /// </summary>
	    private string Key { set; get; }
	}
}
