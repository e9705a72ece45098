/*
 * Builds query strings: each name and value is encoded (Uri.EscapeDataString unless an encoder is
 * given) and the pairs are joined with '&'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Web.Query
{
	public static class UriFactory
	{
		public static Uri Create(Uri uri, IEnumerable<KeyValuePair<string, string>> parameters, Func<string, string> encoder)
		{
			var builder = new UriBuilder(uri);
			var query = CreateUrlEncodedParameters(parameters, encoder);
			builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.TrimStart('?') + "&" + query;
			return builder.Uri;
		}

		public static string CreateUrlEncodedParameters(IEnumerable<KeyValuePair<string, string>> parameters, Func<string, string> encoder)
		{
			encoder = encoder ?? Uri.EscapeDataString;
			return string.Join("&", parameters.Select(p => encoder(p.Key) + "=" + encoder(p.Value ?? string.Empty)));
		}
	}
}
