namespace velneNex.Umbrella.Services.Messaging
{
	/// <summary>
	/// The button which ended a messaging.
	/// </summary>
	public enum MessagingButtonResult
	{
		/// <summary>
		/// The 'Ok' button.
		/// </summary>
		Ok,

		/// <summary>
		/// The 'Cancel' button of a messaging which was completed.
		/// </summary>
		Cancel,

		/// <summary>
		/// The messaging was cancelled.
		/// </summary>
		Canceled
	}
}
