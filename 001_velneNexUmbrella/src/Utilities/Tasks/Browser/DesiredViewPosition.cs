namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	/// <summary>
	/// Where the browser's view should show.
	/// </summary>
	public enum DesiredViewPosition
	{
		Default
	}
}
