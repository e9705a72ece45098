namespace velneNex.Umbrella
{
	/// <summary>
	/// Marks a scheduler that wraps another one to run its work in a context.
	/// </summary>
	public interface IWrappingScheduler
	{
	}
}
