namespace velneNex.Umbrella.Services.Input
{
	/// <summary>
	/// An event (such as a back press) that a handler can cancel.
	/// </summary>
	public class Cancellable
	{
		public bool IsCancelled { get; private set; }

		public void Cancel()
		{
			IsCancelled = true;
		}
	}
}
