/*
 * Stand-in for Windows.Storage.ApplicationDataContainer, not the platform: its values are a real
 * dictionary, kept in memory.
 */
using global::System.Collections.Generic;

namespace Windows.Storage
{
	public class ApplicationDataContainer
	{
		public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
	}
}
