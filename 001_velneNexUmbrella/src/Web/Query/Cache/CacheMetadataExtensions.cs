using System;
using System.Globalization;
using System.Linq;

using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Cache;

namespace velneNex.Umbrella.Web.Query.Cache
{
	/// <summary>
	/// Helper to extract info from an HTTP Cache metdata.
	/// </summary>
	public static class CacheMetadataExtensions
	{
		/// <summary>
		/// Determines the MaxAge defined in an HTTP cache-control metadata.
		/// If no 'Cache-Control' header can be found in the headers, this method will returns null.
		/// </summary>
		public static System.TimeSpan? GetItemHttpMaxAge(this CacheMetadata[] metadata)
		{
			var cacheControls = metadata.Safe().Where(m => string.Equals(m.Key, "Cache-Control", StringComparison.OrdinalIgnoreCase)).ToArray();
			if (cacheControls.Any())
			{
				foreach (var cacheControl in cacheControls)
				{
					var ttl = GetMaxAgeValue(cacheControl.Value);
					if (ttl != null)
					{
						return ttl;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Determines the MaxAge defined in an HTTP cache-control header of the given entity.
		/// If no 'Cache-Control' header can be found in the entity, this method will returns null.
		/// If the given entity has multiple cache-control headers, this method uses the first one.
		/// </summary>
		public static System.TimeSpan? GetEntityMaxAge(this object entity)
		{
			return GetMaxAgeValue(EntityMetadata.GetMetadata<string[]>(entity, "Cache-Control").Safe().FirstOrDefault());
		}

		public static DateTimeOffset? GetItemHttpDate(this CacheMetadata[] metadata)
		{
			var dateMetadata = metadata.Safe().FirstOrDefault(m => string.Equals(m.Key, "Date", StringComparison.OrdinalIgnoreCase));
			if (dateMetadata != null)
			{
				return GetRfc1123DateValue(dateMetadata.Value);
			}

			return null;
		}

		public static DateTimeOffset? GetEntityDate(this object entity)
		{
			return GetRfc1123DateValue(EntityMetadata.GetMetadata<string[]>(entity, "Date").Safe().FirstOrDefault());
		}

		public static DateTimeOffset? GetItemHttpExpires(this CacheMetadata[] metadata)
		{
			var expiresMetadata = metadata.Safe().FirstOrDefault(m => string.Equals(m.Key, "Expires", StringComparison.OrdinalIgnoreCase));
			if (expiresMetadata != null)
			{
				return GetRfc1123DateValue(expiresMetadata.Value);
			}

			return null;
		}

		public static DateTimeOffset? GetEntityExpires(this object entity)
		{
			return GetRfc1123DateValue(EntityMetadata.GetMetadata<string[]>(entity, "Expires").Safe().FirstOrDefault());
		}

		private static DateTimeOffset? GetRfc1123DateValue(string dateMetadata)
		{
			DateTimeOffset date = default(DateTimeOffset);
			var parsed = !String.IsNullOrWhiteSpace(dateMetadata) && DateTimeOffset.TryParseExact(dateMetadata, "r", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);
			if (parsed)
			{
				return date;
			}
			else
			{
				return null;
			}
		}

		private static System.TimeSpan? GetMaxAgeValue(string cacheControlMetadata)
		{
			if (!String.IsNullOrWhiteSpace(cacheControlMetadata))
			{
				var originValue =
					cacheControlMetadata
						.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(o => o.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
						.Where(p => p.Length == 2)
						.ToDictionary(p => p[0].Trim(), p => p[1].Trim())
						.GetValueOrDefault("max-age");

				int intOriginValue;
				if (originValue != null && int.TryParse(originValue, out intOriginValue))
				{
					return System.TimeSpan.FromSeconds(intOriginValue);
				}
			}

			return null;
		}
	}
}
