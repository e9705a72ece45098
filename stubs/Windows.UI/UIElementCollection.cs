/*
 * Stand-in for the list members of the Windows.UI.Xaml UIElementCollection of Uno on Android, not
 * the platform: reading, inserting and removing at an index work on the panel's child views.
 */
using global::System.Collections.Generic;
using Android.Views;

namespace Windows.UI.Xaml.Controls
{
	public partial class UIElementCollection : IList<View>
	{
		public View this[int index]
		{
			get { return _owner.GetChildAt(index); }
			set
			{
				RemoveAt(index);
				Insert(index, value);
			}
		}

		public bool IsReadOnly => false;

		public void Insert(int index, View item) => _owner.AddView(item, index);

		public void RemoveAt(int index) => _owner.RemoveView(_owner.GetChildAt(index));

		public void CopyTo(View[] array, int arrayIndex)
		{
			foreach (var view in this)
			{
				array[arrayIndex++] = view;
			}
		}
	}
}
