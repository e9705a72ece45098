namespace velneNex.Umbrella.Patterns.Persistence
{
	/// <summary>
	/// Data which carries the version of its format.
	/// </summary>
	public interface IVersionable
	{
		int Version { get; set; }
	}
}
