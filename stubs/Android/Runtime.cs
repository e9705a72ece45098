/*
 * Stand-in for Android.Runtime of the Android bindings, not the platform: JavaCast gives the Java
 * object as the requested interface (a plain cast here, as the objects are .NET ones).
 */
namespace Android.Runtime
{
	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this global::Java.Lang.Object instance)
			where TResult : class
			=> (TResult)(object)instance;
	}
}
