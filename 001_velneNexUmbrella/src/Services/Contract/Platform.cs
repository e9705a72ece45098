namespace velneNex.Umbrella.Services.Contract
{
	/// <summary>
	/// Processor architectures.
	/// </summary>
	public enum Platform
	{
		Unknown,
		Intel,
		ARM,
		AMD64,
		IA64
	}
}
