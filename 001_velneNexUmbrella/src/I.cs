namespace velneNex.Umbrella
{
	/// <summary>
	/// Gives access to a value.
	/// </summary>
	public interface I<out T>
	{
		T Value { get; }
	}
}
