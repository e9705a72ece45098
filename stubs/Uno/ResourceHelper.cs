/*
 * Stand-in for Uno's ResourceHelper, not the platform: the application's resources by key, which
 * the application registers; a key not registered finds nothing.
 */
using global::System.Collections.Generic;

namespace Uno.UI
{
	public static class ResourceHelper
	{
		public static IDictionary<string, object> Resources { get; } = new Dictionary<string, object>();

		public static object FindResource(string name) => Resources.TryGetValue(name, out var resource) ? resource : null;
	}
}
