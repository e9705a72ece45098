/*
 * Stand-in for the Android view tree, not the platform: a view knows its parent, and a view group
 * holds its children. Nothing is drawn.
 */
using global::System.Collections.Generic;

namespace Android.Views
{
	public partial class View : global::Java.Lang.Object
	{
		public ViewGroup Parent { get; internal set; }

		/// <summary>
		/// Hands a key event to the view, which reports whether it handled it (a plain view does not).
		/// </summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			return false;
		}

		/// <summary>
		/// The token of the window the view is in.
		/// </summary>
		public global::Android.OS.IBinder WindowToken { get; set; }

		/// <summary>
		/// Called when the view joins the window's tree.
		/// </summary>
		protected internal virtual void OnAttachedToWindow()
		{
		}

		/// <summary>
		/// Called when the view leaves the window's tree.
		/// </summary>
		protected internal virtual void OnDetachedFromWindow()
		{
		}

		internal bool IsAttachedToWindow { get; set; }
	}

	public partial class ViewGroup : View
	{
		private readonly List<View> _children = new List<View>();

		public void RemoveAllViews()
		{
			while (_children.Count > 0)
			{
				RemoveView(_children[_children.Count - 1]);
			}
		}

		public int ChildCount
		{
			get { return _children.Count; }
		}

		public View GetChildAt(int index)
		{
			return _children[index];
		}

		public void AddView(View child)
		{
			AddView(child, _children.Count);
		}

		public void AddView(View child, int index)
		{
			_children.Insert(index, child);
			child.Parent = this;
			if (IsAttachedToWindow)
			{
				Attach(child);
			}
		}

		public void RemoveView(View child)
		{
			if (_children.Remove(child))
			{
				child.Parent = null;
				if (child.IsAttachedToWindow)
				{
					Detach(child);
				}
			}
		}

		internal void MoveView(int oldIndex, int newIndex)
		{
			var child = _children[oldIndex];
			_children.RemoveAt(oldIndex);
			_children.Insert(newIndex, child);
		}

		internal static void Attach(View view)
		{
			view.IsAttachedToWindow = true;
			view.OnAttachedToWindow();
			if (view is ViewGroup group)
			{
				foreach (var child in group._children.ToArray())
				{
					Attach(child);
				}
			}
		}

		internal static void Detach(View view)
		{
			view.IsAttachedToWindow = false;
			view.OnDetachedFromWindow();
			if (view is ViewGroup group)
			{
				foreach (var child in group._children.ToArray())
				{
					Detach(child);
				}
			}
		}
	}

	/// <summary>
	/// The window manager service of a context.
	/// </summary>
	public interface IWindowManager
	{
	}

	internal class WindowManager : global::Java.Lang.Object, IWindowManager
	{
	}
}
