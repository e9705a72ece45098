namespace velneNex.Umbrella.Patterns.IoC
{
	/// <summary>
	/// The container for which an IResolver resolves a type.
	/// </summary>
	public class Container
	{
	}
}
