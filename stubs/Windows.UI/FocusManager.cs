/*
 * Stand-in for Windows.UI.Xaml.Input.FocusManager, not the platform: the focused element is the
 * one last given focus; moving focus goes to the next or previous focusable control among the
 * focused element's siblings, in their order.
 */
using global::System.Linq;
using Windows.UI.Xaml.Controls;

namespace Windows.UI.Xaml.Input
{
	public enum FocusNavigationDirection
	{
		Next,
		Previous,
		Up,
		Down,
		Left,
		Right,
		None
	}

	public static class FocusManager
	{
		private static Control _focused;

		public static object GetFocusedElement() => _focused;

		internal static void Focus(Control control) => _focused = control;

		public static bool TryMoveFocus(FocusNavigationDirection focusNavigationDirection)
		{
			var parent = _focused?.Parent;
			if (parent == null)
			{
				return false;
			}
			var controls = Enumerable.Range(0, parent.ChildCount).Select(parent.GetChildAt).OfType<Control>().Where(c => c.IsEnabled).ToList();
			var index = controls.IndexOf(_focused) + (focusNavigationDirection == FocusNavigationDirection.Previous || focusNavigationDirection == FocusNavigationDirection.Up || focusNavigationDirection == FocusNavigationDirection.Left ? -1 : 1);
			if (index < 0 || index >= controls.Count)
			{
				return false;
			}
			_focused = controls[index];
			return true;
		}
	}
}
