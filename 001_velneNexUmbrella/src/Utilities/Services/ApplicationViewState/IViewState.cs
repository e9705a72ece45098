namespace velneNex.Umbrella.Utilities.Services.ApplicationViewState
{
	/// <summary>
	/// A named state of the application view (e.g. "Narrow", "Wide").
	/// </summary>
	public interface IViewState
	{
		string Name { get; }
	}
}
