/*
 * Stand-in for Android.Runtime.JNIEnv of the Android bindings, not the platform: a global reference
 * keeps the object of a handle alive until it is deleted.
 */
using global::System;
using global::System.Runtime.InteropServices;

namespace Android.Runtime
{
	public static class JNIEnv
	{
		public static IntPtr NewGlobalRef(IntPtr jobject)
		{
			return GCHandle.ToIntPtr(GCHandle.Alloc(GCHandle.FromIntPtr(jobject).Target, GCHandleType.Normal));
		}

		public static void DeleteGlobalRef(IntPtr jobject)
		{
			GCHandle.FromIntPtr(jobject).Free();
		}
	}
}
