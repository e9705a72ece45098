/*
 * Stand-in for the Windows.UI.Xaml.Controls.Panel of Uno on Android, not the platform: a panel is
 * an Android view group whose Children collection really adds and removes the child views, so a
 * child is loaded when it joins a panel that is in the window and unloaded when it leaves it.
 */
using global::System.Collections;
using global::System.Collections.Generic;
using Android.Views;

namespace Windows.UI.Xaml.Controls
{
	public class Panel : FrameworkElement
	{
		public Panel()
		{
			Children = new UIElementCollection(this);
		}

		public UIElementCollection Children { get; }
	}

	public partial class UIElementCollection : IEnumerable<View>
	{
		private readonly ViewGroup _owner;

		internal UIElementCollection(ViewGroup owner)
		{
			_owner = owner;
		}

		public int Count => _owner.ChildCount;

		public void Add(View view) => _owner.AddView(view);

		public bool Remove(View view)
		{
			var contained = Contains(view);
			_owner.RemoveView(view);
			return contained;
		}

		public bool Contains(View view) => IndexOf(view) >= 0;

		public int IndexOf(View view)
		{
			for (var i = 0; i < _owner.ChildCount; i++)
			{
				if (_owner.GetChildAt(i) == view)
				{
					return i;
				}
			}
			return -1;
		}

		public void Clear()
		{
			while (_owner.ChildCount > 0)
			{
				_owner.RemoveView(_owner.GetChildAt(_owner.ChildCount - 1));
			}
		}

		/// <summary>
		/// Moves a child to another index without taking it out of the tree.
		/// </summary>
		public void Move(uint oldIndex, uint newIndex) => _owner.MoveView((int)oldIndex, (int)newIndex);

		public IEnumerator<View> GetEnumerator()
		{
			for (var i = 0; i < _owner.ChildCount; i++)
			{
				yield return _owner.GetChildAt(i);
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
