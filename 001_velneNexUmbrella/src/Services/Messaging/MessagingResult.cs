namespace velneNex.Umbrella.Services.Messaging
{
	/// <summary>
	/// How a messaging ended.
	/// </summary>
	public enum MessagingResult
	{
		/// <summary>
		/// The messaging was completed (e.g. with its 'Ok' button).
		/// </summary>
		Complete,

		/// <summary>
		/// The messaging was cancelled (its 'Cancel' button, or it was dismissed).
		/// </summary>
		Cancel
	}
}
