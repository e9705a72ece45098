/*
 * The kinds an AdDefinition's Type can hold, including Error.
 */
namespace velneNex.Umbrella.Utilities.Core.Ads.Entity
{
	public enum AdType
	{
		Text,
		Image,
		Xhtml,
		Error
	}
}
