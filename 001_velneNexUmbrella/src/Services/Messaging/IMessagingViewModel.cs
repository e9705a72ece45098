namespace velneNex.Umbrella.Services.Messaging
{
	/// <summary>
	/// The view model of a messaging.
	/// </summary>
	public interface IMessagingViewModel
	{
		/// <summary>
		/// Gets or sets the controller of the messaging (set by the service which shows it).
		/// </summary>
		IMessagingController Controller { get; set; }
	}
}
