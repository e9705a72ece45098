/*
 * A transfer preference; Default is its only value.
 */
namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	public enum TransferPreference
	{
		Default
	}
}
