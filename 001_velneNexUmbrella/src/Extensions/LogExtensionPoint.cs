/*
 * Caches one ILog per static type T. The instance is ignored, so a variable's declared type, not
 * its runtime type, picks the logger.
 */
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Extensions
{
	public static class LogExtensionPoint
	{
		public static ILog Log<T>(this T instance)
		{
			return Container<T>.Logger;
		}

		private static class Container<T>
		{
			public static ILog Logger = LogManager.GetLogger(typeof(T));
		}
	}
}
