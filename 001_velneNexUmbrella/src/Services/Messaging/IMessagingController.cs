namespace velneNex.Umbrella.Services.Messaging
{
	/// <summary>
	/// Ends a messaging which is shown.
	/// </summary>
	public interface IMessagingController
	{
		/// <summary>
		/// Ends the messaging with <see cref="MessagingResult.Complete"/>.
		/// </summary>
		void Complete();

		/// <summary>
		/// Ends the messaging with <see cref="MessagingResult.Cancel"/>.
		/// </summary>
		void Cancel();
	}
}
