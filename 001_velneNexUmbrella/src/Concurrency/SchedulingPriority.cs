namespace velneNex.Umbrella.Concurrency
{
	/// <summary>
	/// Offsets added to a base priority; the event loop runs the lowest value first.
	/// </summary>
	public enum SchedulingPriority : sbyte
	{
		ExtraLow = 3,
		Low = 2,
		Normal = 1,
		High = 0
	}
}
