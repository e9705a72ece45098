/*
 * The view that a dialog shows for the messaging service: it holds the content view.
 */
using Android.Views;

namespace Umbrella.Views.Shared.Android.Messaging
{
	public class DialogPopupContainer : ViewGroup
	{
		private View _content;

		/// <summary>
		/// The view shown, replacing the previous one.
		/// </summary>
		public View Content
		{
			get => _content;
			set
			{
				if (_content != null)
				{
					RemoveView(_content);
				}
				_content = value;
				if (value != null)
				{
					AddView(value);
				}
			}
		}
	}
}
