using Windows.UI.Core;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class DesignTimeHelper
	{
		/// <summary>
		/// True when called on the thread of the main dispatcher.
		/// </summary>
		public static bool HasDispatcherAccess
		{
			get { return CoreDispatcher.Main.HasThreadAccess; }
		}

		/// <summary>
		/// False: the code never runs inside a designer here.
		/// </summary>
		public static bool IsInDesignTool
		{
			get { return false; }
		}
	}
}
