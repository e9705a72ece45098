/*
 * Stand-in for Java.Lang.Object of the Android bindings, not the platform: the base of the Android
 * types.
 */
namespace Java.Lang
{
	public class Object : global::System.IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
