/*
 * Stand-in for Java.Lang.Object of the Android bindings, not the platform: the base of the Android
 * types.
 */
namespace Java.Lang
{
	public class Object : global::System.IDisposable
	{
		private global::System.IntPtr _handle;

		/// <summary>
		/// A weak handle on this object, which a global reference can be taken on.
		/// </summary>
		public global::System.IntPtr Handle
		{
			get
			{
				if (_handle == global::System.IntPtr.Zero)
				{
					_handle = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(this, global::System.Runtime.InteropServices.GCHandleType.Weak));
				}
				return _handle;
			}
		}

		/// <summary>
		/// Frees the handle of this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_handle != global::System.IntPtr.Zero)
			{
				global::System.Runtime.InteropServices.GCHandle.FromIntPtr(_handle).Free();
				_handle = global::System.IntPtr.Zero;
			}
		}
	}
}
