namespace velneNex.Umbrella.Services.Messaging
{
	/// <summary>
	/// Shows messagings.
	/// </summary>
	public interface IAsyncMessagingService
	{
		/// <summary>
		/// Shows the messaging of the view model.
		/// </summary>
		/// <returns>How the messaging ended.</returns>
		IAsyncValue<MessagingResult> ShowAsync(IMessagingViewModel viewModel);
	}
}
