/*
 * Stand-in for Android.Graphics bitmaps of the Android bindings, not the platform: a bitmap holds
 * its size; a drawable holds its bitmap. Nothing is decoded or drawn.
 */
namespace Android.Graphics
{
	public class Bitmap : global::Java.Lang.Object
	{
		public Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}
}

namespace Android.Graphics.Drawables
{
	public class BitmapDrawable : global::Java.Lang.Object
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}
}
