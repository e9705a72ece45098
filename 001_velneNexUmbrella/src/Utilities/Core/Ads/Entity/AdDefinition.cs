namespace velneNex.Umbrella.Utilities.Core.Ads.Entity
{
	/// <summary>
	/// An ad to show: its type (which picks the template) and the URL that a tap opens.
	/// </summary>
	public class AdDefinition
	{
		public AdType Type { get; set; }

		public string ClickUrl { get; set; }
	}
}
