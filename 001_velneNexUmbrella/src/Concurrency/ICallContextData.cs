namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Marks the values kept in a slot of the logical call context.
	/// </summary>
	public interface ICallContextData
	{
	}
}
