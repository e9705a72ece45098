namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	/// <summary>
	/// The size the browser's view should take.
	/// </summary>
	public enum DesiredViewSize
	{
		Default
	}
}
